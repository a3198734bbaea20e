/*
 * Fetches chart catalogues for a departure airport, a destination airport and an optional third
 * airport from the chart service, and downloads single charts as JPEG files into a temp folder
 * beside the program. PopulateChartData builds the credential query that DownloadChart also
 * appends, so a download made before it is sent without credentials. A failed catalogue request
 * yields an empty array rather than an error, and a failed download returns without raising
 * LoadingComplete.
 */
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace PSX.NET.EFB
{
    public class NavdataProCharts
    {
        public delegate void Notify();

        public event Notify LoadingComplete;

        public JArray chartsCatalogueDept = new JArray();

        public JArray chartsCatalogueDest = new JArray();

        public JArray chartsCatalogueOther = new JArray();

        private Settings settings = new Settings();

        private HttpClient httpClient = new HttpClient();

        private string login = "";

        public NavdataProCharts()
        {
            this.settings.LoadConfig();
        }

        public async Task PopulateChartData(string originICAO, string destinationICAO, string otherICAO, string appKey, string email, string serial)
        {
            this.login = "?app_key=" + Uri.EscapeDataString(appKey) + "&email=" + Uri.EscapeDataString(email) + "&serial=" + Uri.EscapeDataString(serial);
            this.chartsCatalogueDept = await this.GetCatalogue(originICAO);
            this.chartsCatalogueDest = await this.GetCatalogue(destinationICAO);
            // When otherICAO is null, the previous third catalogue is kept.
            if (otherICAO != null)
            {
                this.chartsCatalogueOther = await this.GetCatalogue(otherICAO);
            }
        }

        public void DownloadChart(string chartId)
        {
            try
            {
                string temp = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "temp");
                Directory.CreateDirectory(temp);
                File.WriteAllBytes(Path.Combine(temp, chartId + ".jpg"), this.httpClient.GetByteArrayAsync(this.settings.NavDataProURL + "chart/" + chartId + this.login).Result);
            }
            catch (Exception)
            {
                return;
            }
            this.LoadingComplete?.Invoke();
        }

        private async Task<JArray> GetCatalogue(string icao)
        {
            try
            {
                return JArray.Parse(await this.httpClient.GetStringAsync(this.settings.NavDataProURL + "charts/" + icao + this.login));
            }
            catch (Exception)
            {
                return new JArray();
            }
        }
    }
}
