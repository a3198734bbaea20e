/*
 * Fetches a flight plan as JSON for an email address from the dispatch server, blocking on each
 * request. It splits the plan's HTML into plain-text pages, downloads the map images into a temp
 * folder beside the program, and fills public fields for the caller. It ends by raising exactly
 * one event: Failed if any step throws, otherwise LoadingComplete. Nothing is assigned until the
 * plan and all images have been fetched, so a failed fetch leaves the previous flight's data in
 * place. DispatchURL comes from the config file as read by the constructor.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;

namespace PSX.NET.EFB
{
    public class DispatchConnection
    {
        public delegate void Notify();

        public event Notify Failed;

        public event Notify LoadingComplete;

        public string FlightNumber;

        public string ScheduledDepatureTime;

        public string OriginICAO;

        public string DestinationICAO;

        public string Loadsheet;

        public List<string> PlanHTMLPages = new List<string>();

        public List<string> PlanImages = new List<string>();

        public List<string> PlanImagesDescriptions = new List<string>();

        private Settings settings = new Settings();

        private HttpClient httpClient = new HttpClient();

        public DispatchConnection()
        {
            this.settings.LoadConfig();
        }

        public void LoadFlightData(string email)
        {
            try
            {
                JObject ofp = JObject.Parse(this.httpClient.GetStringAsync(this.settings.DispatchURL + "flights/" + email + ".json").Result);
                List<string> pages = this.SplitPages((string)ofp["text"]["plan_html"]);
                List<string> images = new List<string>();
                List<string> descriptions = new List<string>();
                string temp = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "temp");
                Directory.CreateDirectory(temp);
                foreach (JToken map in ofp["images"]["map"])
                {
                    string link = (string)map["link"];
                    images.Add(Path.GetFileName(link));
                    descriptions.Add((string)map["name"]);
                    string path = Path.Combine(temp, Path.GetFileName(link));
                    byte[] picture = this.httpClient.GetByteArrayAsync((string)ofp["images"]["directory"] + link).Result;
                    // If the file already exists but cannot be overwritten, for instance because
                    // it is still open, the old copy is kept and loading goes on. Any other write
                    // failure ends in Failed.
                    try
                    {
                        File.WriteAllBytes(path, picture);
                    }
                    catch (IOException) when (File.Exists(path))
                    {
                    }
                }
                this.FlightNumber = (string)ofp["general"]["flight_number"];
                // sched_out is a count of Unix seconds, shown as UTC hours and minutes; for
                // example, 19800 gives "0530".
                this.ScheduledDepatureTime = DateTimeOffset.FromUnixTimeSeconds((long)ofp["times"]["sched_out"]).UtcDateTime.ToString("HHmm");
                this.OriginICAO = (string)ofp["origin"]["icao_code"];
                this.DestinationICAO = (string)ofp["destination"]["icao_code"];
                this.Loadsheet = (string)ofp["loadsheet"];
                this.PlanHTMLPages = pages;
                this.PlanImages = images;
                this.PlanImagesDescriptions = descriptions;
            }
            catch (Exception)
            {
                this.Failed?.Invoke();
                return;
            }
            this.LoadingComplete?.Invoke();
        }

        private List<string> SplitPages(string planHtml)
        {
            List<string> pages = new List<string>();
            foreach (string piece in planHtml.Split("<h2 style=\"page-break-after: always;\">"))
            {
                int start = piece.IndexOf("<!--BKMK///");
                // A piece without a bookmark comment is added to the previous page. If the first
                // piece has none, pages is still empty, so indexing it throws, and LoadFlightData
                // raises Failed.
                if (start < 0)
                {
                    pages[pages.Count - 1] += this.PlainText(piece);
                    continue;
                }
                int end = piece.IndexOf("-->", start) + 3;
                // The bookmark comment is kept unchanged at the start of the page, followed by the
                // rest of the piece reduced to plain text.
                pages.Add(piece.Substring(start, end - start) + this.PlainText(piece.Substring(end)));
            }
            return pages;
        }

        /// <summary>
        /// Comments are matched lazily so that each one is removed on its own, then tags are
        /// removed, and only then are entities decoded. Decoding last means an escaped
        /// "&amp;lt;b&amp;gt;" survives as the literal text "&lt;b&gt;"; for example,
        /// "&lt;b&gt;A&amp;amp;B&lt;/b&gt;" becomes "A&amp;B".
        /// </summary>
        private string PlainText(string html)
        {
            return WebUtility.HtmlDecode(Regex.Replace(html, "<!--.*?-->|<[^>]*>", "", RegexOptions.Singleline));
        }
    }
}
