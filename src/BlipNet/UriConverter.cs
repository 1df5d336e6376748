/*
 * A Json.NET converter that writes a Uri as its absolute string and reads a JSON string back into
 * a Uri.
 */
namespace BlipNet
{
    using System;

    using Newtonsoft.Json;

    internal class UriConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(((Uri)value).AbsoluteUri);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // The Uri(string) constructor rejects a relative address, so the JSON text must be
            // absolute.
            return new Uri((string)reader.Value);
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(Uri).IsAssignableFrom(objectType);
        }
    }
}
