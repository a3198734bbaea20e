using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Text;
using Xunit;

namespace PSX.NET.EFB.Tests
{
    public class DispatchConnectionTests : IDisposable
    {
        private const string Break = "<h2 style=\"page-break-after: always;\"> </h2>";

        private TestHttpServer dispatch = new TestHttpServer();

        private int failed;

        private int completed;

        public DispatchConnectionTests()
        {
            new Settings { DispatchURL = this.dispatch.Address }.SaveConfig();
        }

        public void Dispose()
        {
            this.dispatch.Dispose();
        }

        [Fact]
        public void LoadsTheFlightDispatchedToTheEmail()
        {
            this.Serve("<div style=\"line-height:14px;font-size:13px\"><pre><!--BKMK///OFP///0--><!--BKMK///Summary and Fuel///1-->[OFP]\nBAW117 EGLL-KJFK\n"
                + Break + "<!--BKMK///Navlog///0-->&lt;NAT B&gt; <b>5020N</b>\n" + Break + "<!--BKMK///NOTAM///0-->EGLL NOTAM\n" + Break + "KJFK NOTAM\n</pre></div>");
            this.dispatch.Files["/maps/route.jpg"] = new byte[] { 1, 2, 3 };
            DispatchConnection dispatchConnection = this.Connect();

            dispatchConnection.LoadFlightData("efb.user@example.com");

            Assert.Equal((0, 1), (this.failed, this.completed));
            Assert.Equal("117", dispatchConnection.FlightNumber);
            Assert.Equal("1435", dispatchConnection.ScheduledDepatureTime);
            Assert.Equal("EGLL", dispatchConnection.OriginICAO);
            Assert.Equal("KJFK", dispatchConnection.DestinationICAO);
            Assert.Equal("LOADSHEET FINAL", dispatchConnection.Loadsheet);
            Assert.Equal(new[] { "OFP", "Navlog", "NOTAM" }, dispatchConnection.PlanHTMLPages.ConvertAll(Title));
            Assert.Equal(new[] { "[OFP]\nBAW117 EGLL-KJFK\n", "<NAT B> 5020N\n", "EGLL NOTAM\n KJFK NOTAM\n" }, dispatchConnection.PlanHTMLPages.ConvertAll(Text));
            Assert.Equal(new[] { "route.jpg" }, dispatchConnection.PlanImages);
            Assert.Equal(new[] { "Route" }, dispatchConnection.PlanImagesDescriptions);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "temp", "route.jpg")));

            this.Serve("<pre><!--BKMK///Weather///0-->EGLL METAR\n</pre>");
            dispatchConnection.LoadFlightData("efb.user@example.com");

            Assert.Equal((0, 2), (this.failed, this.completed));
            Assert.Equal(new[] { "Weather" }, dispatchConnection.PlanHTMLPages.ConvertAll(Title));
        }

        [Fact]
        public void AMapInUseKeepsItsCopyAndTheFlightLoads()
        {
            this.Serve("<pre><!--BKMK///OFP///0-->BAW117\n</pre>");
            this.dispatch.Files["/maps/route.jpg"] = new byte[] { 4, 5, 6 };
            string map = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "temp", "route.jpg");
            Directory.CreateDirectory(Path.GetDirectoryName(map));
            File.WriteAllBytes(map, new byte[] { 1, 2, 3 });

            using (new FileStream(map, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                this.Connect().LoadFlightData("efb.user@example.com");
            }

            Assert.Equal((0, 1), (this.failed, this.completed));
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(map));
        }

        [Fact]
        public void EachFailureRaisesFailed()
        {
            this.dispatch.Files["/flights/efb.user@example.com.json"] = Encoding.UTF8.GetBytes("<html>Dispatch is closed</html>");
            DispatchConnection dispatchConnection = this.Connect();

            dispatchConnection.LoadFlightData("nobody@example.com");
            dispatchConnection.LoadFlightData("efb.user@example.com");
            this.Serve("<pre><!--BKMK///OFP///0-->BAW117\n</pre>");
            dispatchConnection.LoadFlightData("efb.user@example.com");
            new Settings { DispatchURL = "http://127.0.0.1:" + TestHttpServer.FreePort() + "/" }.SaveConfig();
            this.Connect().LoadFlightData("efb.user@example.com");

            Assert.Equal((4, 0), (this.failed, this.completed));
        }

        private static string Title(string page)
        {
            int startLoc = page.IndexOf("<!--BKMK///") + 11;
            return page.Substring(startLoc, page.IndexOf("-->") - 4 - startLoc);
        }

        private static string Text(string page)
        {
            return page.Substring(page.IndexOf("-->") + 3).Replace("<h2 style=\"page-break-after: always;\">", "");
        }

        private DispatchConnection Connect()
        {
            DispatchConnection dispatchConnection = new DispatchConnection();
            dispatchConnection.Failed += new DispatchConnection.Notify(() => this.failed++);
            dispatchConnection.LoadingComplete += new DispatchConnection.Notify(() => this.completed++);
            return dispatchConnection;
        }

        private void Serve(string planHtml)
        {
            JObject ofp = new JObject
            {
                ["general"] = new JObject { ["flight_number"] = "117" },
                ["times"] = new JObject { ["sched_out"] = new DateTimeOffset(2026, 12, 11, 14, 35, 0, TimeSpan.Zero).ToUnixTimeSeconds().ToString() },
                ["origin"] = new JObject { ["icao_code"] = "EGLL" },
                ["destination"] = new JObject { ["icao_code"] = "KJFK" },
                ["text"] = new JObject { ["plan_html"] = planHtml },
                ["images"] = new JObject { ["directory"] = this.dispatch.Address + "maps/", ["map"] = new JArray(new JObject { ["name"] = "Route", ["link"] = "route.jpg" }) },
                ["loadsheet"] = "LOADSHEET FINAL"
            };
            this.dispatch.Files["/flights/efb.user@example.com.json"] = Encoding.UTF8.GetBytes(ofp.ToString());
        }
    }
}
