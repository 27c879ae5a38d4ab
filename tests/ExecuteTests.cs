using System;
using System.IO;
using System.Threading;
using Microsoft.SqlServer.Dts.Runtime;
using TelveTo.Web.Scrapping;
using Xunit;

namespace WebScraper.Tests
{
    public class ExecuteTests
    {
        [Fact]
        public void ExecuteLaunchesScraperOverPageRange()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(Path.Combine(folder, "page"));
            Directory.CreateDirectory(Path.Combine(folder, "scrape results"));
            for (var page = 1; page <= 3; page++)
            {
                File.WriteAllText(Path.Combine(folder, "page", page.ToString()),
                    $"<article class=\"post\"><div><img src=\"/{page}.jpg\"></div><p class=\"summary\"> Page {page} </p></article>");
            }
            var scrapeResults = Path.Combine(folder, "scrape results", "results.csv");
            var task = new WebScraperTask
            {
                Filename = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DJWebScraper.exe"),
                Blog = new Uri(folder).AbsoluteUri + "/page/",
                ArticleClass = "post",
                ArticleSummaryFindClass = "summary",
                PageRangeStart = 1,
                PageRangeEnd = 2,
                ScrapeResults = scrapeResults
            };
            var events = new RecordingEvents();

            Assert.Equal(DTSExecResult.Success, task.Validate(null, null, events, null));
            Assert.Equal(DTSExecResult.Success, task.Execute(null, null, events, null, null));
            Assert.Empty(events.Errors);
            Assert.Contains("Get PageRangeEnd: PageRangeEnd = [2].", events.Information);

            // Execute does not wait for the scraper, so wait for its results here.
            var expected = new[] { "Page,Image,Summary", "1,\"/1.jpg\",\"Page 1\"", "2,\"/2.jpg\",\"Page 2\"" };
            var lines = new string[0];
            for (var tries = 0; tries < 300 && lines.Length < expected.Length; tries++)
            {
                Thread.Sleep(100);
                lines = File.Exists(scrapeResults) ? File.ReadAllLines(scrapeResults) : lines;
            }
            Assert.Equal(expected, lines);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void MissingScraperFailsWithOneError()
        {
            var task = new WebScraperTask { Filename = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "DJWebScraper.exe") };
            var events = new RecordingEvents();

            Assert.Equal(DTSExecResult.Failure, task.Execute(null, null, events, null, null));
            Assert.Single(events.Errors);
            Assert.StartsWith("Execute: ", events.Errors[0]);
        }
    }
}
