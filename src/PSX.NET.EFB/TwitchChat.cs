/*
 * Joins the configured Twitch channel when constructed, collects each chat message as "name: text"
 * in chatMessages, and raises IncomingChatMessage after each one. The list is never trimmed here.
 * The message handler is attached before Connect is called.
 */
using System.Collections.Generic;
using TwitchLib.Client;
using TwitchLib.Client.Enums;
using TwitchLib.Client.Events;
using TwitchLib.Client.Models;

namespace PSX.NET.EFB
{
    public class TwitchChat
    {
        public delegate void Notify();

        public event Notify IncomingChatMessage;

        public List<string> chatMessages = new List<string>();

        private TwitchClient client = new TwitchClient(ClientProtocol.WebSocket);

        public TwitchChat(Settings settings)
        {
            settings.LoadConfig();
            this.client.Initialize(new ConnectionCredentials(settings.TwitchUserName, settings.TwitchOAuthToken, settings.TwitchChatURL), settings.TwitchChannel);
            this.client.OnMessageReceived += this.Client_OnMessageReceived;
            this.client.Connect();
        }

        private void Client_OnMessageReceived(object sender, OnMessageReceivedArgs e)
        {
            this.chatMessages.Add(e.ChatMessage.DisplayName + ": " + e.ChatMessage.Message);
            this.IncomingChatMessage?.Invoke();
        }
    }
}
