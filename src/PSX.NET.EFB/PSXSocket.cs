/*
 * Connects over TCP on a background thread and reads key=value lines. It answers the id request
 * with the client name and keeps the latest values of four keys in public fields, raising UIUpdate
 * after each such line. SendMessage writes raw text back over the same connection. Any connection,
 * read or parse error ends the thread silently, with no reconnect.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace PSX.NET.EFB
{
    public class PSXSocket
    {
        public delegate void Notify();

        public event Notify UIUpdate;

        public int PwrState;

        public int AirState;

        public int AutoMan;

        public string Towing = "000000";

        public string doorMode = "";

        public string pbDir = "";

        private StreamWriter writer;

        public void Start(string ip, int port, string clientName)
        {
            new Thread(() => this.Run(ip, port, clientName)) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Until Run has opened the connection, writer is null and the exception is swallowed, so
        /// early messages are dropped. Write adds no newline, so callers must supply their own
        /// terminator.
        /// </summary>
        public void SendMessage(string line)
        {
            try
            {
                this.writer.Write(line);
            }
            catch (Exception)
            {
            }
        }

        private void Run(string ip, int port, string clientName)
        {
            try
            {
                TcpClient client = new TcpClient(ip, port);
                StreamReader reader = new StreamReader(client.GetStream());
                this.writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\n" };
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Splitting stops at the first =, so a value may itself contain =. For a
                    // tracked key, a line with no = has no pair[1], and reading it throws and ends
                    // the loop.
                    string[] pair = line.Split('=', 2);
                    switch (pair[0])
                    {
                        // Only the four tracked keys reach UIUpdate. The id reply and unknown keys
                        // skip it through continue.
                        case "id":
                            this.writer.WriteLine("name=" + clientName);
                            continue;
                        case "Qi132":
                            this.PwrState = int.Parse(pair[1]);
                            break;
                        case "Qi174":
                            this.AirState = int.Parse(pair[1]);
                            break;
                        case "Qi181":
                            this.AutoMan = int.Parse(pair[1]);
                            break;
                        case "Qi191":
                            this.Towing = pair[1];
                            break;
                        default:
                            continue;
                    }
                    this.UIUpdate?.Invoke();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
