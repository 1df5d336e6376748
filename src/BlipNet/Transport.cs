/*
 * Names a message transport by numeric id and name, mapped to the JSON keys id and name. Message
 * and Subscription embed it as a nested object.
 */
namespace BlipNet
{
    using Newtonsoft.Json;

    public class Transport
    {
        private int id;
        private string name;

        [JsonProperty("id")]
        public int Id
        {
            get { return this.id; }
            set { this.id = value; }
        }

        [JsonProperty("name")]
        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }
    }
}
