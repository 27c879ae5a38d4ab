/*
 * Runs an external scraper executable as a Dts runtime task and exposes its settings as properties
 * that can be edited in the designer. Validate checks those settings in a fixed order and reports
 * only the first problem, as one error event. Execute reads each setting through a getter that
 * logs it. It then hands the values to ExecuteWebScraperProcess, which builds a quoted, positional
 * command line, starts the executable and waits for it to exit. Any exception during execution
 * becomes an error event and a Failure result.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using Microsoft.SqlServer.Dts.Runtime;

namespace TelveTo.Web.Scrapping
{
    /// <summary>
    /// Registers the class with the Dts runtime and designer, giving its display name, embedded
    /// icon resource, editor type and task category.
    /// </summary>
    [DtsTask(
     DisplayName = "WebScraper",
             IconResource = "WebScraper.WebScraperIcon.ico",
             UITypeName = "Web Scrapping Task,Version=1.0.0.0,Culture = Neutral,PublicKeyToken = 12345abc6789de01",
             TaskType = "PackageMaintenance",
     TaskContact = "WebScraper; TelveTo; web scraping",
     RequiredProductLevel = DTSProductLevel.None)]
    public class WebScraperTask : Microsoft.SqlServer.Dts.Runtime.Task
    {
        /// <summary>
        /// The default range is inclusive, so pages 1 through 5 give five pages, well under the
        /// 25-page limit that Validate enforces.
        /// </summary>
        private const int DEFAULT_PG_RANGE_START = 1;
        private const int DEFAULT_PG_RANGE_END = 5;
        /// <summary>
        /// The default executable path and the default output file further down are starting values
        /// only; the matching properties can replace them.
        /// </summary>
        private const string DEFAULT_FILENAME = @"C:\TelveTo\DJWebScraper.exe";
        private const string DEFAULT_BLOG = @"https://www.engadget.com/reviews/latest/page/";
        /// <summary>
        /// The image tag is the only scraping selector with a non-empty default; every class and
        /// attribute selector starts empty.
        /// </summary>
        private const string DEFAULT_IMAGE_FIND_TAG = "div";
        private const string DEFAULT_SCRAPE_RESULTS = @"C:\TelveTo\scrape_results.csv";

        /// <summary>
        /// Seeds every property so none starts null. ArticleClass and ArticleSummaryFindClass are
        /// left empty, and Validate rejects that, so a new task must have both set before it
        /// validates.
        /// </summary>
        public WebScraperTask()
        {
            ScrapeResults = DEFAULT_SCRAPE_RESULTS;
            PageRangeStart = DEFAULT_PG_RANGE_START;
            PageRangeEnd = DEFAULT_PG_RANGE_END;
            Filename = DEFAULT_FILENAME;
            Blog = DEFAULT_BLOG;
            ArticleClass = string.Empty;
            ArticleImageFindTag = DEFAULT_IMAGE_FIND_TAG;
            ArticleImageFindClass = string.Empty;
            ArticleImageFindAttrib = string.Empty;
            ArticleSummaryFindClass = string.Empty;
        }

        #region Parameters

        /// <summary>
        /// Each property sits under one category in the designer's property grid, labelled by its
        /// DisplayName. The values reach the scraper in the order that ExecuteWebScraperProcess
        /// sets, not the order declared here.
        /// </summary>
        [System.ComponentModel.Category("Web Scrapper")]
        [DisplayName("ScrapeResults")]
        public String ScrapeResults { get; set; }

        /// <summary>
        /// PageRangeStart and PageRangeEnd are inclusive page numbers. Validate requires each to be
        /// above zero and the span between them to be at most 25 pages.
        /// </summary>
        [System.ComponentModel.Category("Web Scrapper")]
        [DisplayName("PageRangeStart")]
        public int PageRangeStart { get; set; }

        [System.ComponentModel.Category("Web Scrapper")]
        [DisplayName("PageRangeEnd")]
        public int PageRangeEnd { get; set; }

        [System.ComponentModel.Category("Web Scrapper")]
        [DisplayName("Filename")]
        public String Filename { get; set; }

        [System.ComponentModel.Category("Web Scrapper")]
        [DisplayName("Blog")]
        public String Blog { get; set; }

        [System.ComponentModel.Category("Web Scrapper")]
        [DisplayName("ArticleClass")]
        public String ArticleClass { get; set; }

        [System.ComponentModel.Category("Web Scrapper")]
        [DisplayName("ArticleImageFindTag")]
        public String ArticleImageFindTag { get; set; }

        /// <summary>
        /// Validate does not check ArticleImageFindClass or ArticleImageFindAttrib, so either may
        /// stay empty. An empty value is still passed as an empty quoted argument, which keeps the
        /// later arguments in their positions.
        /// </summary>
        [System.ComponentModel.Category("Web Scrapper")]
        [DisplayName("ArticleImageFindClass")]
        public String ArticleImageFindClass { get; set; }

        [System.ComponentModel.Category("Web Scrapper")]
        [DisplayName("ArticleImageFindAttrib")]
        public String ArticleImageFindAttrib { get; set; }

        [System.ComponentModel.Category("Web Scrapper")]
        [DisplayName("ArticleSummaryFindClass")]
        public String ArticleSummaryFindClass { get; set; }
        #endregion

        #region Execution Methods
        /// <summary>
        /// Computes every check first, then returns at the first failing one in the listed order,
        /// so one call raises a single error even when several settings are wrong. Only when all
        /// checks pass does it defer to the base Task validation.
        /// </summary>
        public override DTSExecResult Validate(Connections connections, VariableDispenser variableDispenser, IDTSComponentEvents componentEvents, IDTSLogging log)
        {
            var isFilenameEmpty = string.IsNullOrEmpty(Filename);
            var isBlogEmpty = string.IsNullOrEmpty(Blog);
            var articleClassEmpty = string.IsNullOrEmpty(ArticleClass);
            var articleImageFindTagEmpty = string.IsNullOrEmpty(ArticleImageFindTag);
            var articleSummaryFindClassEmpty = string.IsNullOrEmpty(ArticleSummaryFindClass);
            var pageRangeStartGtZero = PageRangeStart > 0;
            var pageRangeEndGtZero = PageRangeEnd > 0;
            // Both ends are scraped, so the page count is the difference plus one. Start 1 and end
            // 25 passes (25 pages); 1 to 26 fails. If end is below start, the count is below one,
            // and this check passes.
            var pageRangeGtMax = (PageRangeEnd - PageRangeStart + 1) > 25;
            var isScrapeResultsEmpty = string.IsNullOrEmpty(ScrapeResults);

            // Example: with the constructor defaults, Filename and Blog pass, and the call stops
            // at the ArticleClass check after firing one error.
            if (isFilenameEmpty) return ValidationError(componentEvents, "Filename is required.");
            if (isBlogEmpty) return ValidationError(componentEvents, "Blog is required.");
            if (articleClassEmpty) return ValidationError(componentEvents, "Article Class is required.");
            if (articleImageFindTagEmpty) return ValidationError(componentEvents, "Article Find Tag is required.");
            if (articleSummaryFindClassEmpty) return ValidationError(componentEvents, "Article Summary Find Class is required.");
            if (!pageRangeStartGtZero) return ValidationError(componentEvents, "Page Range Start must be greater than zero.");
            if (!pageRangeEndGtZero) return ValidationError(componentEvents, "Page Range End must be greater than zero.");
            if (pageRangeGtMax) return ValidationError(componentEvents, "Only allowed to scrape a maximum of 25 pages at one time with the FREE version.");
            if (isScrapeResultsEmpty) return ValidationError(componentEvents, "Scrape Results is required.");

            return base.Validate(connections, variableDispenser, componentEvents, log);
        }

        /// <summary>
        /// Fires one error event tagged with the Validate subcomponent and returns Failure, so each
        /// check in Validate can report and exit in a single statement.
        /// </summary>
        private static DTSExecResult ValidationError(IDTSComponentEvents componentEvents, string description)
        {
            componentEvents.FireError(0, "Validate", description, "", 0);
            return DTSExecResult.Failure;
        }

        /// <summary>
        /// Each setting is read and logged as an information event before launch, so the log shows
        /// the values actually used. Any exception, whether from a getter, from process launch or
        /// from the scraper's nonzero exit code, becomes a single error event with its message and
        /// stack trace, and Execute returns Failure.
        /// </summary>
        public override DTSExecResult Execute(Connections connections, VariableDispenser variableDispenser, IDTSComponentEvents componentEvents, IDTSLogging log, object transaction)
        {
            try
            {
                // The getters run in this order, so their information events appear in the log in
                // this order; each one returns its property value unchanged.
                var fileName = GetFilename(componentEvents);
                var blog = GetBlog(componentEvents);
                var articleClass = GetArticleClass(componentEvents);
                var articleImageFindTag = GetArticleImageFindTag(componentEvents);
                var articleImageFindClass = GetArticleImageFindClass(componentEvents);
                var articleImageFindAttrib = GetArticleImageFindAttrib(componentEvents);
                var articleSummaryFindClass = GetArticleSummaryFindClass(componentEvents);
                var pageRangeStart = GetPageRangeStart(componentEvents);
                var pageRangeEnd = GetPageRangeEnd(componentEvents);
                var scrapeResults = GetScrapeResults(componentEvents);
                ExecuteWebScraperProcess(variableDispenser, fileName, blog, articleClass, articleImageFindTag, articleImageFindClass, 
                    articleImageFindAttrib, articleSummaryFindClass, pageRangeStart, pageRangeEnd, scrapeResults);
            }
            catch (Exception ex)
            {
                // Joins the message and the stack trace into one text so that the single error
                // event carries both.
                var errMsg = ex.Message + Environment.NewLine + ex.StackTrace;
                componentEvents.FireError(0, "Execute", errMsg, "", 0);
                return DTSExecResult.Failure;
            }
            // Execution reaches Success only after the scraper has exited with code zero.
            return DTSExecResult.Success;
        }

        /// <summary>
        /// Each getter reads its property once, logs it inside brackets and returns that same
        /// value. The brackets make an empty value show as [] and keep leading or trailing spaces
        /// visible. The refire flag is passed by ref because the event method takes it that way.
        /// </summary>
        private string GetScrapeResults(IDTSComponentEvents componentEvents)
        {
            var result = ScrapeResults;
            bool refire = true;
            componentEvents.FireInformation(0, "Get ScrapeResults", $"ScrapeResults = [{result}].", "", 0, ref refire);
            return result;
        }

        /// <summary>
        /// Page numbers are logged with plain integer formatting, for example PageRangeStart = [1].
        /// </summary>
        private int GetPageRangeStart(IDTSComponentEvents componentEvents)
        {
            var result = PageRangeStart;
            bool refire = true;
            componentEvents.FireInformation(0, "Get PageRangeStart", $"PageRangeStart = [{result}].", "", 0, ref refire);
            return result;
        }

        private int GetPageRangeEnd(IDTSComponentEvents componentEvents)
        {
            var result = PageRangeEnd;
            bool refire = true;
            componentEvents.FireInformation(0, "Get PageRangeEnd", $"PageRangeEnd = [{result}].", "", 0, ref refire);
            return result;
        }

        private string GetBlog(IDTSComponentEvents componentEvents)
        {
            var result = Blog;
            bool refire = true;
            componentEvents.FireInformation(0, "Get Blog", $"Blog = [{result}].", "", 0, ref refire);
            return result;
        }

        private string GetFilename(IDTSComponentEvents componentEvents)
        {
            var result = Filename;
            bool refire = true;
            componentEvents.FireInformation(0, "Get Filename", $"Filename = [{result}].", "", 0, ref refire);
            return result;
        }

        private string GetArticleClass(IDTSComponentEvents componentEvents)
        {
            var result = ArticleClass;
            bool refire = true;
            componentEvents.FireInformation(0, "Get Article Class", $"ArticleClass = [{result}].", "", 0, ref refire);
            return result;
        }

        private string GetArticleImageFindTag(IDTSComponentEvents componentEvents)
        {
            var result = ArticleImageFindTag;
            bool refire = true;
            componentEvents.FireInformation(0, "Get Article Image Find Tag", $"ArticleImageFindTag = [{result}].", "", 0, ref refire);
            return result;
        }

        private string GetArticleImageFindClass(IDTSComponentEvents componentEvents)
        {
            var result = ArticleImageFindClass;
            bool refire = true;
            componentEvents.FireInformation(0, "Get Article Image Find Class", $"ArticleImageFindClass = [{result}].", "", 0, ref refire);
            return result;
        }

        private string GetArticleImageFindAttrib(IDTSComponentEvents componentEvents)
        {
            var result = ArticleImageFindAttrib;
            bool refire = true;
            componentEvents.FireInformation(0, "Get ArticleImageFindAttrib", $"ArticleImageFindAttrib = [{result}].", "", 0, ref refire);
            return result;
        }

        private string GetArticleSummaryFindClass(IDTSComponentEvents componentEvents)
        {
            var result = ArticleSummaryFindClass;
            bool refire = true;
            componentEvents.FireInformation(0, "Get ArticleSummaryFindClass", $"ArticleSummaryFindClass = [{result}].", "", 0, ref refire);
            return result;
        }

        private void ExecuteWebScraperProcess(VariableDispenser variableDispenser, string fileName, string blog, string articleClass, string articleImageFindTag, 
            string articleImageFindClass, string articleImageFindAttrib, string articleSummaryFindClass, 
            int pageRangeStart, int pageRangeEnd, string scrapeResults)
        {
            // The executable path is passed as it is, and the arguments are built
            // separately.
            var start = new ProcessStartInfo(fileName);
            // Every string goes through QuoteArgument, so a value that is empty or contains spaces
            // still forms exactly one argument. The two page numbers are appended unquoted because
            // integers contain no spaces or quotes. Example: an empty image class, start 1 and end
            // 5 produce "div" "" … 1 5 "…".
            start.Arguments = QuoteArgument(blog) + " " +
                              QuoteArgument(articleClass) + " " +
                              QuoteArgument(articleImageFindTag) + " " +
                              QuoteArgument(articleImageFindClass) + " " +
                              QuoteArgument(articleImageFindAttrib) + " " +
                              QuoteArgument(articleSummaryFindClass) + " " +
                              pageRangeStart + " " +
                              pageRangeEnd + " " +
                              QuoteArgument(scrapeResults);

            // blog
            // ArticleClass
            // ArticleImageFindTag
            // Article Image Find Class
            // Article Image Find Attrib
            // Article Summary Find Class
            // PageRangeStart
            // PageRangeEnd
            // ScrapeResults

            using (Process proc = new Process())
            {
                // No output is redirected, so the task does not capture the scraper's console
                // output.
                proc.StartInfo = start;
                // Execute waits for scraping to finish, so later steps find the results. A nonzero
                // exit code, or an exception from Start such as a missing executable, is caught by
                // Execute and reported as a failure.
                proc.Start();
                // WaitForExit has no timeout, so Execute does not return until the scraper process
                // ends. ExitCode can only be read after that point.
                proc.WaitForExit();
                // The message names the executable and the code, for example "… exited with code
                // 2.", and Execute's catch turns it into the error event.
                if (proc.ExitCode != 0) throw new Exception($"{fileName} exited with code {proc.ExitCode}.");
            }
        }

        /// <summary>
        /// Quotes one value using the usual Windows backslash-and-quote rules, so the receiving
        /// program splits it back into exactly one argument. A null value is treated as empty and
        /// becomes "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            // Puts a backslash before each double quote and doubles any backslashes directly in
            // front of it so they stay literal. For example, a"b becomes a\"b, and x\" becomes
            // x\\\".
            var escaped = System.Text.RegularExpressions.Regex.Replace(value ?? string.Empty, @"(\\*)""", @"$1$1\""");
            // Doubles trailing backslashes because the closing quote added next would otherwise be
            // escaped by them. For example, C:\out\ becomes C:\out\\, which the program reads back
            // as C:\out\.
            escaped = System.Text.RegularExpressions.Regex.Replace(escaped, @"(\\+)$", @"$1$1");
            // Wraps the escaped text in quotes, so an empty value still produces the two-character
            // argument "".
            return "\"" + escaped + "\"";
        }
        #endregion
    }
}
