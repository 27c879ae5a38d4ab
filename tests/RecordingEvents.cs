/*
 * Keeps every error and information message in raised order so tests can assert on exact text. The
 * lists are never cleared, so one instance accumulates across calls.
 */
using System.Collections.Generic;
using Microsoft.SqlServer.Dts.Runtime;

namespace WebScraper.Tests
{
    /// <summary>
    /// Records each event the task raises as "subComponent: description".
    /// </summary>
    public class RecordingEvents : IDTSComponentEvents
    {
        public List<string> Errors { get; } = new List<string>();
        public List<string> Information { get; } = new List<string>();

        public void FireError(int errorCode, string subComponent, string description, string helpFile, int helpContext)
        {
            Errors.Add($"{subComponent}: {description}");
        }

        public void FireInformation(int informationCode, string subComponent, string description, string helpFile, int helpContext, ref bool fireAgain)
        {
            Information.Add($"{subComponent}: {description}");
        }
    }
}
