using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace PSX.NET.EFB.Tests
{
    public class NavdataProChartsTests : IDisposable
    {
        private TestHttpServer navdataPro = new TestHttpServer();

        public NavdataProChartsTests()
        {
            new Settings { NavDataProURL = this.navdataPro.Address }.SaveConfig();
            foreach (string icao in new[] { "EGLL", "KJFK", "LFPG" })
            {
                this.navdataPro.Files["/charts/" + icao] = Encoding.UTF8.GetBytes("[{ \"chart_id\": \"" + icao + "_SID\", \"chart_name\": \"SID\", \"chart_type\": \"SID\" }]");
            }
        }

        public void Dispose()
        {
            this.navdataPro.Dispose();
        }

        [Fact]
        public async Task PopulateChartDataFillsTheThreeCatalogues()
        {
            NavdataProCharts navdataProCharts = new NavdataProCharts();

            await navdataProCharts.PopulateChartData("EGLL", "KJFK", "LFPG", "key", "pilot@example.com", "S-1");

            Assert.Equal("EGLL_SID", (string)navdataProCharts.chartsCatalogueDept[0]["chart_id"]);
            Assert.Equal("KJFK_SID", (string)navdataProCharts.chartsCatalogueDest[0]["chart_id"]);
            Assert.Equal("LFPG_SID", (string)navdataProCharts.chartsCatalogueOther[0]["chart_id"]);
            Assert.Contains("/charts/LFPG?app_key=key&email=pilot%40example.com&serial=S-1", this.navdataPro.Requests);
        }

        [Fact]
        public async Task UnknownAirportLeavesItsCatalogueEmptyAndNullOtherIsNotAskedFor()
        {
            NavdataProCharts navdataProCharts = new NavdataProCharts();

            await navdataProCharts.PopulateChartData("EGLL", "ZZZZ", null, "key", "pilot@example.com", "S-1");

            Assert.Single(navdataProCharts.chartsCatalogueDept);
            Assert.Empty(navdataProCharts.chartsCatalogueDest);
            Assert.Empty(navdataProCharts.chartsCatalogueOther);
            Assert.Equal(2, this.navdataPro.Requests.Count);
        }

        [Fact]
        public void DownloadChartWritesTheChartBeforeLoadingComplete()
        {
            this.navdataPro.Files["/chart/EGLL_SID"] = new byte[] { 0xFF, 0xD8, 0xFF };
            NavdataProCharts navdataProCharts = new NavdataProCharts();
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "temp", "EGLL_SID.jpg");
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            byte[] shown = null;
            navdataProCharts.LoadingComplete += new NavdataProCharts.Notify(() => shown = File.ReadAllBytes(path));

            navdataProCharts.DownloadChart("EGLL_SID");

            Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF }, shown);
        }
    }
}
