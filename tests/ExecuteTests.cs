/*
 * Drives WebScraperTask against the DJWebScraper.exe in the test's base directory. Pages are files
 * in a temporary folder reached through a file URI. The first test checks the CSV written for
 * pages 1 to 2, then widens the range and expects exactly one error. The second points Filename at
 * a missing executable.
 */
using System;
using System.IO;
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
            // The GUID name keeps repeated runs from sharing files.
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(Path.Combine(folder, "page"));
            // The space in this folder name means the results path must reach the scraper as a
            // single argument for the CSV to land there.
            Directory.CreateDirectory(Path.Combine(folder, "scrape results"));
            for (var page = 1; page <= 3; page++)
            {
                // Each file is named by its number alone, so Blog plus a page number, such as
                // .../page/2, names a file.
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
            // The task reports each property read as information in the form "Get Name: Name =
            // [value].".
            Assert.Contains("Get PageRangeEnd: PageRangeEnd = [2].", events.Information);
            // Page 3 exists but is absent, so the range end is inclusive; the summary's
            // surrounding spaces are trimmed.
            Assert.Equal(new[] { "Page,Image,Summary", "1,\"/1.jpg\",\"Page 1\"", "2,\"/2.jpg\",\"Page 2\"" },
                File.ReadAllLines(scrapeResults));

            // Page 4 is missing, so the scraper exits with an error and Execute fails.
            task.PageRangeEnd = 4;
            Assert.Equal(DTSExecResult.Failure, task.Execute(null, null, events, null, null));
            // The recorder still holds the first run, which raised no errors, so this one error
            // comes from the failing run.
            Assert.Single(events.Errors);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void MissingScraperFailsWithOneError()
        {
            // The GUID folder is never created, so the executable cannot exist.
            var task = new WebScraperTask { Filename = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "DJWebScraper.exe") };
            var events = new RecordingEvents();

            Assert.Equal(DTSExecResult.Failure, task.Execute(null, null, events, null, null));
            Assert.Single(events.Errors);
            Assert.StartsWith("Execute: ", events.Errors[0]);
        }
    }
}
