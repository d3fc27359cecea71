/*
 * Keeps fixed report and progress texts in static groups. Each group is built once from key and
 * text pairs into a dictionary that its indexer reads. Texts holding {0} or {1} are format
 * templates that the caller fills in. A group holds no state beyond its dictionary, so reads need
 * no setup.
 */
using System.Collections.Generic;

namespace SCMLib
{
    /// <summary>
    /// Texts of the older report (ReportPuzzle) and its progress window, in groups read by key:
    /// Strings.Report["NOCHANGES"]. A key no group holds reads as the key itself.
    /// </summary>
    public static class Strings
    {
        /// <summary>A group of texts read by key.</summary>
        public sealed class Group
        {
            private readonly Dictionary<string, string> texts = new Dictionary<string, string>();

            internal Group(params string[] pairs)
            {
                // Arguments are read two at a time. With five arguments, i takes 0 and 2, and the
                // lone fifth item is dropped because 4 + 1 < 5 fails. A repeated key keeps its
                // later text.
                for (int i = 0; i + 1 < pairs.Length; i += 2)
                    texts[pairs[i]] = pairs[i + 1];
            }

            public string this[string key]
            {
                get
                {
                    string text;
                    // A null key makes TryGetValue throw ArgumentNullException instead of falling
                    // back to the key.
                    return texts.TryGetValue(key, out text) ? text : key;
                }
            }
        }

        /// <summary>
        /// Some texts take format arguments. For example, Report["SERVERGROUP"] yields a template
        /// that needs two of them, {0} and {1}.
        /// </summary>
        public static readonly Group Report = new Group(
            "ATTACHED", "Report is generated in the Quality Audit mode.",
            "AUDITPROBLEM", "Report creation was interrupted, and this report contains incomplete information.",
            "CHANGES", "Changes found since the previous snapshot",
            "CHANGESLIGHT", "Changes found since the previous snapshot (details are available in the full edition)",
            "COPYRIGHT", "Copyright",
            "ERRORS", "Report wasn't created correctly.",
            "FIRSTRUN", "The first snapshot was taken",
            "FIRSTRUN2", "The first snapshot was taken",
            "FIRSTRUNATTACH", "Some operations were performed with errors due to incomplete initial data",
            "FIRSTRUNATTACH2", "Some operations were performed with errors due to incomplete initial data",
            "FOOTER", "End of report",
            "FSSERVER", "changes will be reported from the next run",
            "FSSERVERTAIL", "changes will be reported for these servers from the next run",
            "NOCHANGES", "No changes found.",
            "SERVERGROUP", "Server {0} belongs to group {1}",
            "SUCCESS", "All changes were saved in the report.",
            "SUMMARYREPORT", "Summary report");

        /// <summary>
        /// Each of these texts takes the server as {0} and a message as {1}.
        /// </summary>
        public static readonly Group FScript = new Group(
            "SCHANAL", "Failed to build the report rows for server {0}: {1}",
            "SKIP", "Following error occured when processing report for server {0} : {1}",
            "SRVERROR", "Failed to compare the snapshots of server {0}: {1}");

        public static readonly Group Progress = new Group(
            "BUILDREPORT1", "Building report: {0}",
            "READCHANGES", "Reading changes{0}");

        public static readonly Group Progress_ = new Group(
            "PROCESS", "Processing");

        public static readonly Group ProgressDlg = new Group(
            "MULTISTEPOPERATION", "step {0} of {1}");

        public static readonly Group HTML = new Group(
            "COLOR", "#000000");
    }
}
