// Stand-in for DJWebScraper.exe, the scraper program that WebScraperTask launches, which can't be
// had here. Written from the task's call: it scrapes each page in range and writes the results CSV.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using HtmlAgilityPack;

namespace DJWebScraper
{
    public static class Program
    {
        /// <summary>
        /// Arguments by position: blog, article class, image tag, image class, image attribute,
        /// summary class, start page, end page, results path.
        /// </summary>
        public static void Main(string[] args)
        {
            var blog = args[0];
            var articleClass = args[1];
            var articleImageFindTag = args[2];
            var articleImageFindClass = args[3];
            var articleImageFindAttrib = args[4];
            var articleSummaryFindClass = args[5];
            var pageRangeStart = int.Parse(args[6]);
            var pageRangeEnd = int.Parse(args[7]);
            var scrapeResults = args[8];

            var csv = new StringBuilder();
            csv.AppendLine("Page,Image,Summary");
            using (var client = new WebClient())
            {
                for (var page = pageRangeStart; page <= pageRangeEnd; page++)
                {
                    var document = new HtmlDocument();
                    document.LoadHtml(client.DownloadString(blog + page));
                    foreach (var article in document.DocumentNode.Descendants().Where(n => n.HasClass(articleClass)))
                    {
                        var imageElement = article.Descendants(articleImageFindTag)
                            .FirstOrDefault(n => articleImageFindClass.Length == 0 || n.HasClass(articleImageFindClass));
                        // DescendantsAndSelf("img") yields the element itself whatever its name, so filter here.
                        var image = imageElement == null ? null
                            : articleImageFindAttrib.Length > 0 ? imageElement.GetAttributeValue(articleImageFindAttrib, null)
                            : imageElement.DescendantsAndSelf().FirstOrDefault(n => n.Name == "img")?.GetAttributeValue("src", null);
                        var summaryElement = article.Descendants().FirstOrDefault(n => n.HasClass(articleSummaryFindClass));
                        var summary = summaryElement == null ? null : HtmlEntity.DeEntitize(summaryElement.InnerText).Trim();
                        csv.AppendLine(page + "," + QuoteField(image) + "," + QuoteField(summary));
                    }
                }
            }
            File.WriteAllText(scrapeResults, csv.ToString());
        }

        // Empty when nothing is found; inner quotes are doubled.
        private static string QuoteField(string value)
        {
            return "\"" + (value ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }
    }
}
