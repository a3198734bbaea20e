using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace PSX.NET.EFB.Tests
{
    public class PSXSocketTests
    {
        [Fact]
        public void ConnectsAndFollowsTheVariablesPSXSends()
        {
            TcpListener psx = new TcpListener(IPAddress.Loopback, 0);
            psx.Start();
            PSXSocket psxSocket = new PSXSocket();
            SemaphoreSlim updates = new SemaphoreSlim(0);
            psxSocket.UIUpdate += new PSXSocket.Notify(() => updates.Release());

            psxSocket.Start("127.0.0.1", ((IPEndPoint)psx.LocalEndpoint).Port, "PSX.NET EFB");
            TcpClient client = psx.AcceptTcpClient();
            StreamReader reader = new StreamReader(client.GetStream());
            StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\n" };
            writer.WriteLine("id=1");
            writer.WriteLine("version=10.0.0");
            Assert.Equal("name=PSX.NET EFB", reader.ReadLine());

            writer.WriteLine("Qi132=9");
            Assert.True(updates.Wait(5000));
            Assert.Equal(9, psxSocket.PwrState);
            Assert.DoesNotContain(psxSocket.Towing.Substring(1, 2), new[] { "10", "80", "79", "98", "20", "15", "97", "78" });
            writer.WriteLine("Qs123=unknown");
            writer.WriteLine("Qi174=1");
            Assert.True(updates.Wait(5000));
            Assert.Equal(1, psxSocket.AirState);
            Assert.Equal(0, updates.CurrentCount);
            Assert.Equal(9, psxSocket.PwrState);
            writer.WriteLine("Qi181=636664");
            Assert.True(updates.Wait(5000));
            Assert.Equal(636664, psxSocket.AutoMan);
            writer.WriteLine("Qi191=110150");
            Assert.True(updates.Wait(5000));
            Assert.Equal("10", psxSocket.Towing.Substring(1, 2));

            psxSocket.SendMessage("addon=DOORS.MODULE;;;;CLOSE" + "\n");
            Assert.Equal("addon=DOORS.MODULE;;;;CLOSE", reader.ReadLine());
            psx.Stop();
        }

        [Fact]
        public void WithoutPSXStartAndSendMessageDoNotThrow()
        {
            PSXSocket psxSocket = new PSXSocket();
            psxSocket.Start("127.0.0.1", TestHttpServer.FreePort(), "PSX.NET EFB");
            Thread.Sleep(500);
            psxSocket.SendMessage("Qi132=1" + "\n");
        }
    }
}
