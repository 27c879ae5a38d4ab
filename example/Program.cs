/*
 * Runs a WebScraperTask from the command line as a host would. Each argument's text is converted
 * to its property's type by that property's converter. Events go to the console, and the exit code
 * is 0 only when the last step run returned Success.
 */
using System;
using System.ComponentModel;
using Microsoft.SqlServer.Dts.Runtime;
using TelveTo.Web.Scrapping;

namespace WebScraperExample
{
    /// <summary>
    /// Does the host's part: sets the task's properties from Name=Value arguments, validates it
    /// and, when that succeeds, executes it.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var task = new WebScraperTask();
            foreach (var arg in args)
            {
                var parts = arg.Split(new[] { '=' }, 2);
                var property = TypeDescriptor.GetProperties(task)[parts[0]];
                // The invariant-culture conversion turns PageRangeEnd=25 into the int 25 whatever
                // the machine's locale.
                property.SetValue(task, property.Converter.ConvertFromInvariantString(parts[1]));
            }

            var events = new ConsoleEvents();
            var result = task.Validate(null, null, events, null);
            Console.WriteLine($"Validate: {result}");
            if (result == DTSExecResult.Success)
            {
                result = task.Execute(null, null, events, null, null);
                Console.WriteLine($"Execute: {result}");
            }
            // When Validate fails, result still holds Failure, so Execute never runs and the exit
            // code is 1.
            return result == DTSExecResult.Success ? 0 : 1;
        }

        /// <summary>
        /// Help file, help context and codes are dropped, and fireAgain is left as the caller
        /// passed it.
        /// </summary>
        private class ConsoleEvents : IDTSComponentEvents
        {
            public void FireError(int errorCode, string subComponent, string description, string helpFile, int helpContext)
            {
                Console.WriteLine($"Error: {subComponent}: {description}");
            }

            public void FireInformation(int informationCode, string subComponent, string description, string helpFile, int helpContext, ref bool fireAgain)
            {
                Console.WriteLine($"Information: {subComponent}: {description}");
            }
        }
    }
}
