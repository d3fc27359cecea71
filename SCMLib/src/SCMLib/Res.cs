using System.Collections.Generic;

namespace SCMLib
{
    /// <summary>
    /// Progress texts of the event-log analysis (SCEventAnalyzer), read by name.
    /// </summary>
    public static class Res
    {
        private static readonly Dictionary<string, string> texts = new Dictionary<string, string>
        {
            { "ProgressTextOf", "Analyzing event log {0} of {1}" },
            { "progressfinished", "Event log analysis finished" }
        };

        /// <summary>The text of the name; a name not held reads as itself.</summary>
        public static string str(string name)
        {
            string text;
            return texts.TryGetValue(name, out text) ? text : name;
        }
    }
}
