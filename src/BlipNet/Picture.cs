/*
 * Holds a picture's numeric id, its image address and an update path, each bound to a JSON name by
 * Json.NET attributes.
 */
namespace BlipNet
{
    using System;

    using Newtonsoft.Json;

    public class Picture
    {
        private int id;
        private Uri url;
        private string updatePath;

        [JsonProperty("id")]
        public int Id
        {
            get { return this.id; }
            set { this.id = value; }
        }

        /// <summary>
        /// Goes through UriConverter, so the JSON value must be an absolute address.
        /// </summary>
        [JsonConverter(typeof(UriConverter))]
        [JsonProperty("url")]
        public Uri Url
        {
            get { return this.url; }
            set { this.url = value; }
        }

        /// <summary>
        /// Kept as a plain string rather than a Uri, so no conversion applies.
        /// </summary>
        [JsonProperty("update_path")]
        public string UpdatePath
        {
            get { return this.updatePath; }
            set { this.updatePath = value; }
        }
    }
}
