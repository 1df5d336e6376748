/*
 * Checks that Message and Picture read and write with Newtonsoft.Json using the API's snake_case
 * member names, and that Picture.Url takes only absolute addresses. Read and Write share one
 * serializer, so a round trip uses the same settings as a single read.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Xunit;

namespace BlipNet.Tests
{
    public class JsonTests
    {
        /// <summary>
        /// JSON members with no matching property, such as "unknown" below, are skipped instead of
        /// raising an error.
        /// </summary>
        static readonly JsonSerializer Serializer = new JsonSerializer { MissingMemberHandling = MissingMemberHandling.Ignore };

        static T Read<T>(string json)
        {
            using (var reader = new StringReader(json))
                return (T)Serializer.Deserialize(reader, typeof(T));
        }

        static string Write(object value)
        {
            var writer = new StringWriter();
            Serializer.Serialize(writer, value);
            return writer.ToString();
        }

        [Fact]
        public void MessageAndPictureRoundTrip()
        {
            // created_at has no zone and must read as the same wall-clock time.
            var message = Read<Message>("{\"id\":7,\"created_at\":\"2009-03-04 10:20:30\",\"transport\":{\"id\":2,\"name\":\"api\"},"
                + "\"body\":\"hi\",\"type\":\"DirectedMessage\",\"user_path\":\"/users/alice\",\"recipient_path\":\"/users/bob\",\"unknown\":1}");
            Assert.Equal(7, message.Id);
            Assert.Equal(new DateTime(2009, 3, 4, 10, 20, 30), message.CreatedAt);
            Assert.Equal("api", message.Transport.Name);
            Assert.Equal(MessageType.DirectedMessage, message.MessageType);
            Assert.Equal("/users/bob", message.RecipientPath);
            // Writing and reading back must keep the date, the type name and the transport id.
            var again = Read<Message>(Write(message));
            Assert.Equal(message.CreatedAt, again.CreatedAt);
            Assert.Equal(MessageType.DirectedMessage, again.MessageType);
            Assert.Equal(2, again.Transport.Id);

            var picture = Read<Picture>("{\"id\":3,\"url\":\"http://example.org/p/3.jpg\",\"update_path\":\"/updates/7\"}");
            Assert.Equal(new Uri("http://example.org/p/3.jpg"), picture.Url);
            Assert.Contains("\"url\":\"http://example.org/p/3.jpg\"", Write(picture));
        }

        [Fact]
        public void UriConverterRefusesRelativeAddresses()
        {
            // A relative or null address is refused on reading, and a relative Uri on writing,
            // each with its own exception type.
            Assert.Throws<UriFormatException>(() => Read<Picture>("{\"id\":3,\"url\":\"p/3.jpg\"}"));
            Assert.Throws<ArgumentNullException>(() => Read<Picture>("{\"id\":3,\"url\":null}"));
            Assert.Throws<InvalidOperationException>(() => Write(new Picture { Url = new Uri("p/3.jpg", UriKind.Relative) }));
        }
    }
}
