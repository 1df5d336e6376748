/*
 * Holds a user's numeric id and login, along with string paths to the user's background, avatar
 * and current status, each bound to a snake_case JSON name for Json.NET.
 */
namespace BlipNet
{
    using Newtonsoft.Json;

    public class User
    {
        private int id;
        private string login;
        /// <summary>
        /// These are paths, not nested Background or Avatar objects, so reading a User does not
        /// fill in those records.
        /// </summary>
        private string backgroundPath;
        private string avatarPath;
        private string currentStatusPath;

        [JsonProperty("id")]
        public int Id
        {
            get { return this.id; }
            set { this.id = value; }
        }

        /// <summary>
        /// The login is kept as plain text, exactly as the JSON supplies it.
        /// </summary>
        [JsonProperty("login")]
        public string Login
        {
            get { return this.login; }
            set { this.login = value; }
        }

        [JsonProperty("background_path")]
        public string BackgroundPath
        {
            get { return this.backgroundPath; }
            set { this.backgroundPath = value; }
        }

        [JsonProperty("avatar_path")]
        public string AvatarPath
        {
            get { return this.avatarPath; }
            set { this.avatarPath = value; }
        }

        [JsonProperty("current_status_path")]
        public string CurrentStatusPath
        {
            get { return this.currentStatusPath; }
            set { this.currentStatusPath = value; }
        }
    }
}
