/*
 * Holds one shortened-link record for Json.NET: its id, creation time, hit count, full target
 * address and short code, each bound to a snake_case JSON name.
 */
namespace BlipNet
{
    using System;

    using Newtonsoft.Json;

    public class Shortlink
    {
        private int id;
        private DateTime createdAt;
        private int hitCount;
        private Uri originalLink;
        private string shortcode;

        [JsonProperty("id")]
        public int Id
        {
            get { return this.id; }
            set { this.id = value; }
        }

        [JsonProperty("created_at")]
        public DateTime CreatedAt
        {
            get { return this.createdAt; }
            set { this.createdAt = value; }
        }

        [JsonProperty("hit_count")]
        public int HitCount
        {
            get { return this.hitCount; }
            set { this.hitCount = value; }
        }

        /// <summary>
        /// The full address goes through UriConverter. Because that converter writes AbsoluteUri,
        /// the Uri it holds must be absolute.
        /// </summary>
        [JsonConverter(typeof(UriConverter))]
        [JsonProperty("original_link")]
        public Uri OriginalLink
        {
            get { return this.originalLink; }
            set { this.originalLink = value; }
        }

        /// <summary>
        /// The short code is a plain string, and nothing here builds a full short address from it.
        /// </summary>
        [JsonProperty("shortcode")]
        public string Shortcode
        {
            get { return this.shortcode; }
            set { this.shortcode = value; }
        }
    }
}
