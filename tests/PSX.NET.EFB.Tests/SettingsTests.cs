using System;
using System.IO;
using Xunit;

namespace PSX.NET.EFB.Tests
{
    public class SettingsTests
    {
        private static readonly string ConfigPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.json");

        [Fact]
        public void SaveConfigWritesWhatLoadConfigReadsBack()
        {
            new Settings { psxIP = "127.0.0.2", psxPort = 10748, AirlineCode = "BAW", NavdataProSerial = "S-1", TwitchChannel = "efbpilot" }.SaveConfig();

            Assert.Contains("\"psxPort\": 10748", File.ReadAllText(ConfigPath));
            Settings settings = new Settings();
            settings.LoadConfig();
            Assert.Equal("127.0.0.2", settings.psxIP);
            Assert.Equal(10748, settings.psxPort);
            Assert.Equal("BAW", settings.AirlineCode);
            Assert.Equal("S-1", settings.NavdataProSerial);
            Assert.Equal("efbpilot", settings.TwitchChannel);
        }

        [Fact]
        public void MissingFileOrFieldLeavesTheDefaults()
        {
            File.Delete(ConfigPath);
            Settings settings = new Settings();
            settings.LoadConfig();
            Assert.Equal(10747, settings.psxPort);
            Assert.Equal("wss://irc-ws.chat.twitch.tv:443", settings.TwitchChatURL);

            File.WriteAllText(ConfigPath, "{ \"AirlineCode\": \"BAW\" }");
            settings = new Settings();
            settings.LoadConfig();
            Assert.Equal("BAW", settings.AirlineCode);
            Assert.Equal(10747, settings.psxPort);
        }
    }
}
