using System;
using Newtonsoft.Json;

namespace BlipNet
{
    internal class UriConverter : JsonConverter
    {
        /// <summary>
        /// Writes the absolute form, so a relative Uri throws here instead of being written.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value)
        {
            writer.WriteValue(((System.Uri)value).AbsoluteUri);
        }

        public override object ReadJson(JsonReader reader, Type objectType)
        {
            // Assumes the token is a string; a null or relative value fails to build an absolute
            // Uri.
            return new Uri((string)reader.Value);
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(Uri).IsAssignableFrom(objectType);
        }
    }
}
