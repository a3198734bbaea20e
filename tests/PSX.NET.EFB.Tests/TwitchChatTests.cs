using System;
using System.Collections.Generic;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace PSX.NET.EFB.Tests
{
    public class TwitchChatTests
    {
        [Fact]
        public async Task JoinsTheChannelAndCollectsItsMessages()
        {
            string address = "127.0.0.1:" + TestHttpServer.FreePort() + "/";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://" + address);
            listener.Start();
            // TwitchChat gets a fresh Settings, so these values reach it only through the saved
            // config, which all tests share.
            new Settings { TwitchChatURL = "ws://" + address, TwitchUserName = "efbpilot", TwitchOAuthToken = "token", TwitchChannel = "EFBChannel" }.SaveConfig();
            SemaphoreSlim incoming = new SemaphoreSlim(0);

            TwitchChat twitchChat = new TwitchChat(new Settings());
            twitchChat.IncomingChatMessage += new TwitchChat.Notify(() => incoming.Release());
            WebSocket chat = (await (await listener.GetContextAsync()).AcceptWebSocketAsync(null)).WebSocket;

            List<string> login = new List<string>();
            // Login lines may span several frames, and the channel is expected in lower case.
            while (!login.Contains("JOIN #efbchannel"))
            {
                login.AddRange(Receive(chat));
            }
            Assert.Contains("PASS oauth:token", login);
            Assert.Contains("NICK efbpilot", login);
            // The tagged line should use its display-name, and the untagged one its nick. Both
            // arrive in one frame.
            Send(chat, "@badge-info=;display-name=PilotFan;mod=0 :pilotfan!pilotfan@pilotfan.tmi.twitch.tv PRIVMSG #efbchannel :Nice landing!\r\n"
                + ":viewer!viewer@viewer.tmi.twitch.tv PRIVMSG #efbchannel :hello\r\n");
            // The semaphore is released once per message, and each wait lasts up to five seconds.
            Assert.True(incoming.Wait(5000));
            Assert.True(incoming.Wait(5000));
            Assert.Equal(new[] { "PilotFan: Nice landing!", "viewer: hello" }, twitchChat.chatMessages);
            Send(chat, "PING :tmi.twitch.tv\r\n");
            Assert.Equal(new[] { "PONG :tmi.twitch.tv" }, Receive(chat));
            listener.Close();
        }

        [Fact]
        public void WithoutAChatServerTheConstructorDoesNotThrow()
        {
            // Nothing listens on this port, so the connection fails.
            new Settings { TwitchChatURL = "ws://127.0.0.1:" + TestHttpServer.FreePort() + "/", TwitchChannel = "efbchannel" }.SaveConfig();

            TwitchChat twitchChat = new TwitchChat(new Settings());
            Thread.Sleep(500);

            Assert.Empty(twitchChat.chatMessages);
        }

        private static string[] Receive(WebSocket chat)
        {
            byte[] buffer = new byte[4096];
            // One call reads one frame of at most 4096 bytes and fails after five seconds.
            WebSocketReceiveResult result = chat.ReceiveAsync(buffer, new CancellationTokenSource(5000).Token).Result;
            return Encoding.UTF8.GetString(buffer, 0, result.Count).Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
        }

        private static void Send(WebSocket chat, string lines)
        {
            chat.SendAsync(Encoding.UTF8.GetBytes(lines), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
        }
    }
}
