/*
 * Describes one subscription between two users as JSON: the path of the tracked user, the path of
 * the tracking user, and the Transport used.
 */
namespace BlipNet
{
    using Newtonsoft.Json;

    public class Subscription
    {
        /// <summary>
        /// Both user references are stored as string paths, not as User objects.
        /// </summary>
        private string trackedUserPath;
        private string trackingUserPath;
        private Transport transport;

        [JsonProperty("tracked_user_path")]
        public string TrackedUserPath
        {
            get { return this.trackedUserPath; }
            set { this.trackedUserPath = value; }
        }

        [JsonProperty("tracking_user_path")]
        public string TrackingUserPath
        {
            get { return this.trackingUserPath; }
            set { this.trackingUserPath = value; }
        }

        /// <summary>
        /// The same Transport type that Message embeds.
        /// </summary>
        [JsonProperty("transport")]
        public Transport Transport
        {
            get { return this.transport; }
            set { this.transport = value; }
        }
    }
}
