/*
 * Carries one message as Json.NET reads or writes it: its id, creation time, body, kind and the
 * Transport it came through, each bound to a snake_case JSON name. Links to the sender, the
 * recipient and any attached pictures, recording or movie are held as string paths rather than as
 * nested objects or Uris.
 */
namespace BlipNet
{
    using System;

    using Newtonsoft.Json;

    public class Message
    {
        private int id;
        private DateTime createdAt;
        private Transport transport;
        private string body;
        private MessageType messageType;
        private string userPath;
        private string recipientPath;
        private string picturesPath;
        private string recordingPath;
        private string moviePath;

        [JsonProperty("id")]
        public int Id
        {
            get { return this.id; }
            set { this.id = value; }
        }

        /// <summary>
        /// Parsed from created_at by Json.NET's default date handling.
        /// </summary>
        [JsonProperty("created_at")]
        public DateTime CreatedAt
        {
            get { return this.createdAt; }
            set { this.createdAt = value; }
        }

        /// <summary>
        /// A nested JSON object, read into a Transport with its own id and name.
        /// </summary>
        [JsonProperty("transport")]
        public Transport Transport
        {
            get { return this.transport; }
            set { this.transport = value; }
        }

        [JsonProperty("body")]
        public string Body
        {
            get { return this.body; }
            set { this.body = value; }
        }

        /// <summary>
        /// The JSON key is type. No string enum converter is attached, so the kind is written as
        /// its number; for example, PrivateMessage is written as 2.
        /// </summary>
        [JsonProperty("type")]
        public MessageType MessageType
        {
            get { return this.messageType; }
            set { this.messageType = value; }
        }

        /// <summary>
        /// These paths are plain strings and do not pass through UriConverter, so their text is
        /// kept exactly as read.
        /// </summary>
        [JsonProperty("user_path")]
        public string UserPath
        {
            get { return this.userPath; }
            set { this.userPath = value; }
        }

        [JsonProperty("recipient_path")]
        public string RecipientPath
        {
            get { return this.recipientPath; }
            set { this.recipientPath = value; }
        }

        [JsonProperty("pictures_path")]
        public string PicturesPath
        {
            get { return this.picturesPath; }
            set { this.picturesPath = value; }
        }

        [JsonProperty("recording_path")]
        public string RecordingPath
        {
            get { return this.recordingPath; }
            set { this.recordingPath = value; }
        }

        [JsonProperty("movie_path")]
        public string MoviePath
        {
            get { return this.moviePath; }
            set { this.moviePath = value; }
        }
    }
}
