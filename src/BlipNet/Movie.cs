/*
 * Holds a movie's numeric id and address, bound to the JSON names id and url for Json.NET.
 */
namespace BlipNet
{
    using System;

    using Newtonsoft.Json;

    public class Movie
    {
        private int id;
        private Uri url;

        [JsonProperty("id")]
        public int Id
        {
            get { return this.id; }
            set { this.id = value; }
        }

        /// <summary>
        /// Read and written through UriConverter as an absolute address string.
        /// </summary>
        [JsonConverter(typeof(UriConverter))]
        [JsonProperty("url")]
        public Uri Url
        {
            get { return this.url; }
            set { this.url = value; }
        }
    }
}
