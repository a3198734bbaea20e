// Replacement for TwitchLib.Client 3.x (not served by NuGet here): Twitch chat, IRC over a WebSocket.
using System;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TwitchLib.Client.Enums;
using TwitchLib.Client.Events;
using TwitchLib.Client.Models;

namespace TwitchLib.Client
{
    public class TwitchClient
    {
        public event EventHandler<OnMessageReceivedArgs> OnMessageReceived;

        private ConnectionCredentials credentials;

        private string channel;

        private ClientWebSocket socket = new ClientWebSocket();

        /// <summary>
        /// The protocol argument is ignored and a WebSocket is always used, unlike TwitchLib, which
        /// chooses TCP or WebSocket from it.
        /// </summary>
        public TwitchClient(ClientProtocol protocol = ClientProtocol.WebSocket)
        {
        }

        public void Initialize(ConnectionCredentials credentials, string channel)
        {
            this.credentials = credentials;
            this.channel = channel.ToLower();
        }

        public void Connect()
        {
            Task.Run(this.Run);
        }

        private async Task Run()
        {
            // Any connection or read error ends the session silently, with no reconnect and no
            // event, unlike TwitchLib, which raises events such as OnDisconnected and
            // OnConnectionError.
            try
            {
                await this.socket.ConnectAsync(new Uri(this.credentials.TwitchWebsocketURI), CancellationToken.None);
                await this.Send("CAP REQ :twitch.tv/tags");
                await this.Send("PASS " + this.credentials.TwitchOAuth);
                await this.Send("NICK " + this.credentials.TwitchUsername);
                await this.Send("JOIN #" + this.channel);
                byte[] buffer = new byte[4096];
                StringBuilder received = new StringBuilder();
                while (true)
                {
                    WebSocketReceiveResult result = await this.socket.ReceiveAsync(buffer, CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        return;
                    }
                    received.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
                    if (!result.EndOfMessage)
                    {
                        continue;
                    }
                    foreach (string line in received.ToString().Split("\r\n", StringSplitOptions.RemoveEmptyEntries))
                    {
                        await this.Handle(line);
                    }
                    received.Clear();
                }
            }
            catch (Exception)
            {
            }
        }

        private async Task Handle(string line)
        {
            string tags = "";
            if (line.StartsWith("@"))
            {
                tags = line.Substring(0, line.IndexOf(' '));
                line = line.Substring(tags.Length + 1);
            }
            if (line.StartsWith("PING"))
            {
                await this.Send("PONG" + line.Substring(4));
                return;
            }
            string[] parts = line.Split(' ', 4);
            if (parts.Length == 4 && parts[1] == "PRIVMSG")
            {
                ChatMessage message = new ChatMessage();
                message.Username = parts[0].Substring(1, parts[0].IndexOf('!') - 1);
                message.DisplayName = message.Username;
                foreach (string tag in tags.TrimStart('@').Split(';'))
                {
                    if (tag.StartsWith("display-name=") && tag.Length > 13)
                    {
                        message.DisplayName = tag.Substring(13);
                    }
                }
                message.Message = parts[3].Substring(1);
                this.OnMessageReceived?.Invoke(this, new OnMessageReceivedArgs { ChatMessage = message });
            }
        }

        private Task Send(string line)
        {
            return this.socket.SendAsync(Encoding.UTF8.GetBytes(line + "\r\n"), WebSocketMessageType.Text, true, CancellationToken.None);
        }
    }
}
