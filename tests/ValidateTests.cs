/*
 * Checks the rules Validate enforces. NewTask sets both selector classes, so each page-range case
 * fails only for its own reason.
 */
using Microsoft.SqlServer.Dts.Runtime;
using TelveTo.Web.Scrapping;
using Xunit;

namespace WebScraper.Tests
{
    public class ValidateTests
    {
        private static WebScraperTask NewTask()
        {
            return new WebScraperTask { ArticleClass = "post", ArticleSummaryFindClass = "summary" };
        }

        [Fact]
        public void NewTaskFailsUntilSelectorClassesAreSet()
        {
            var events = new RecordingEvents();
            // A bare task yields exactly one error, naming Article Class.
            Assert.Equal(DTSExecResult.Failure, new WebScraperTask().Validate(null, null, events, null));
            Assert.Equal(new[] { "Validate: Article Class is required." }, events.Errors);

            events = new RecordingEvents();
            Assert.Equal(DTSExecResult.Success, NewTask().Validate(null, null, events, null));
            Assert.Empty(events.Errors);
        }

        /// <summary>
        /// Bounds 1 to 25 pass and 1 to 26 fail at the 25-page limit. Start 0 and end 0 each fail,
        /// while start 5 above end 2 passes, so Validate does not compare the two bounds.
        /// </summary>
        [Theory]
        [InlineData(1, 25, null)]
        [InlineData(1, 26, "Only allowed to scrape a maximum of 25 pages at one time with the FREE version.")]
        [InlineData(0, 5, "Page Range Start must be greater than zero.")]
        [InlineData(1, 0, "Page Range End must be greater than zero.")]
        [InlineData(5, 2, null)]
        public void PageRangeRules(int start, int end, string error)
        {
            var task = NewTask();
            task.PageRangeStart = start;
            task.PageRangeEnd = end;
            var events = new RecordingEvents();

            var result = task.Validate(null, null, events, null);

            Assert.Equal(error == null ? DTSExecResult.Success : DTSExecResult.Failure, result);
            // The empty array matches an empty Errors list because Assert.Equal compares the
            // sequences element by element.
            Assert.Equal(error == null ? new string[0] : new[] { "Validate: " + error }, events.Errors);
        }
    }
}
