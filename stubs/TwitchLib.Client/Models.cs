// Replacement for TwitchLib.Client 3.x (not served by NuGet here): the members TwitchChat calls.
namespace TwitchLib.Client.Models
{
    public class ConnectionCredentials
    {
        public string TwitchUsername;

        public string TwitchOAuth;

        public string TwitchWebsocketURI;

        public ConnectionCredentials(string twitchUsername, string twitchOAuth, string twitchWebsocketURI)
        {
            this.TwitchUsername = twitchUsername;
            this.TwitchOAuth = twitchOAuth.StartsWith("oauth:") ? twitchOAuth : "oauth:" + twitchOAuth;
            this.TwitchWebsocketURI = twitchWebsocketURI;
        }
    }

    public class ChatMessage
    {
        public string Username;

        public string DisplayName;

        public string Message;
    }
}
