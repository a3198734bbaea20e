/*
 * Holds the program's options with their defaults and reads or writes them as indented JSON in
 * config.json beside the program. Each class that needs options makes its own instance and calls
 * LoadConfig, so values saved later are seen only by instances that load afterwards.
 */
using Newtonsoft.Json;
using System;
using System.IO;

namespace PSX.NET.EFB
{
    public class Settings
    {
        private static readonly string ConfigPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.json");

        public string psxIP = "127.0.0.1";

        public int psxPort = 10747;

        public string clientName = "PSX.NET EFB";

        public string AirlineCode = "";

        public string appKey = "";

        public string NavDataProEmail = "";

        public string NavdataProSerial = "";

        public string NavDataProURL = "";

        public string DispatchURL = "";

        public string vPilotVNCIP = "";

        public string vPilotVNCPassword = "";

        public string TwitchChannel = "";

        public string TwitchUserName = "";

        public string TwitchOAuthToken = "";

        public string TwitchChatURL = "wss://irc-ws.chat.twitch.tv:443";

        public void LoadConfig()
        {
            if (File.Exists(ConfigPath))
            {
                // PopulateObject overwrites only the keys present in the file, so missing keys
                // keep the defaults above; with no file at all, every default stays.
                JsonConvert.PopulateObject(File.ReadAllText(ConfigPath), this);
            }
        }

        public void SaveConfig()
        {
            File.WriteAllText(ConfigPath, JsonConvert.SerializeObject(this, Formatting.Indented));
        }
    }
}
