using Newtonsoft.Json;

namespace BlipNet
{
    public class Subscription
    {
        /// <summary>
        /// The names must match the service's JSON keys exactly, not the C# property names.
        /// </summary>
        [JsonProperty("tracked_user_path")]
        public string TrackedUserPath { get; set; }

        [JsonProperty("tracking_user_path")]
        public string TrackingUserPath { get; set; }

        [JsonProperty("transport")]
        public Transport Transport { get; set; }
    }
}
