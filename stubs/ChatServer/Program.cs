// Stand-in for Twitch chat: IRC over a WebSocket on this machine, that passes PRIVMSG between the clients of a channel.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

int port = args.Length > 0 ? int.Parse(args[0]) : 8081;
List<Viewer> viewers = new List<Viewer>();
HttpListener listener = new HttpListener();
listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
listener.Start();
Console.WriteLine("Chat stand-in on ws://127.0.0.1:" + port + "/: each line typed here is posted to the channel by 'viewer'");
new Thread(() =>
{
    string line;
    while ((line = Console.ReadLine()) != null)
    {
        Post(null, "viewer", line);
    }
}) { IsBackground = true }.Start();
while (true)
{
    HttpListenerContext context = listener.GetContext();
    _ = Task.Run(() => Serve(context));
}

async Task Serve(HttpListenerContext context)
{
    Viewer viewer = new Viewer { Socket = (await context.AcceptWebSocketAsync(null)).WebSocket };
    lock (viewers)
    {
        viewers.Add(viewer);
    }
    try
    {
        byte[] buffer = new byte[4096];
        StringBuilder received = new StringBuilder();
        while (viewer.Socket.State == WebSocketState.Open)
        {
            WebSocketReceiveResult result = await viewer.Socket.ReceiveAsync(buffer, CancellationToken.None);
            received.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
            if (!result.EndOfMessage)
            {
                continue;
            }
            foreach (string line in received.ToString().Split("\r\n", StringSplitOptions.RemoveEmptyEntries))
            {
                // PASS and CAP REQ lines are ignored here, so any token is accepted and relayed
                // lines carry no tags. Twitch, by contrast, rejects a bad token and adds tags
                // after CAP REQ twitch.tv/tags. No PING is ever sent either.
                string[] parts = line.Split(' ', 3);
                if (parts[0] == "NICK")
                {
                    viewer.Nick = parts[1];
                }
                if (parts[0] == "JOIN")
                {
                    viewer.Channel = parts[1];
                }
                if (parts[0] == "PRIVMSG" && parts.Length == 3)
                {
                    Post(viewer, viewer.Nick, parts[2].Substring(1));
                }
            }
            received.Clear();
        }
    }
    catch (Exception)
    {
    }
    lock (viewers)
    {
        viewers.Remove(viewer);
    }
}

void Post(Viewer sender, string nick, string text)
{
    lock (viewers)
    {
        foreach (Viewer viewer in viewers)
        {
            if (viewer != sender && viewer.Channel != null && (sender == null || viewer.Channel == sender.Channel))
            {
                string line = ":" + nick + "!" + nick + "@" + nick + ".tmi.twitch.tv PRIVMSG " + viewer.Channel + " :" + text + "\r\n";
                try
                {
                    viewer.Socket.SendAsync(Encoding.UTF8.GetBytes(line), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
                }
                catch (Exception)
                {
                }
            }
        }
    }
}

class Viewer
{
    public WebSocket Socket;

    public string Nick;

    public string Channel;
}
