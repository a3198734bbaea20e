// Replacement for TwitchLib.Client 3.x (not served by NuGet here): the members TwitchChat calls.
namespace TwitchLib.Client.Enums
{
    public enum ClientProtocol
    {
        TCP,
        WebSocket
    }
}
