// Stand-in for OmotVnc.Controls' VncHost (not served by NuGet here): it connects and reads the RFB version line, and draws nothing.
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace PollRobots.OmotVnc.Controls
{
    public class VncHost : UserControl
    {
        private TcpClient client;

        public bool IsConnected { get; private set; }

        public bool ScaleToFit { get; set; }

        public async Task ConnectAsync(string host, int port, string password)
        {
            try
            {
                this.client = new TcpClient();
                await this.client.ConnectAsync(host, port);
                string version = await new StreamReader(this.client.GetStream()).ReadLineAsync();
                this.IsConnected = version != null && version.StartsWith("RFB ");
            }
            catch (Exception)
            {
            }
        }

        public Task UpdateAsync()
        {
            return Task.CompletedTask;
        }
    }
}
