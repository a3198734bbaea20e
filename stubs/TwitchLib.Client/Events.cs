// Replacement for TwitchLib.Client 3.x (not served by NuGet here): the members TwitchChat calls.
using System;
using TwitchLib.Client.Models;

namespace TwitchLib.Client.Events
{
    public class OnMessageReceivedArgs : EventArgs
    {
        public ChatMessage ChatMessage;
    }
}
