using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using EllaVanLib.DataBase;
using EllaVanLib.DataBase.SC;

namespace SCMLib.Reporting
{
    /// <summary>
    /// The HTML pieces that the reports share: text turned into HTML, the evaluation notice, the
    /// list of common errors, the table of the servers' errors and the summary of the changes.
    /// </summary>
    public abstract class Report2
    {
        /// <summary>
        /// Plain text as HTML: the text encoded, each line break a &lt;br&gt;.
        /// </summary>
        protected string Unbr(string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;
            string html = HttpUtility.HtmlEncode(text);
            html = html.Replace("\r\n", "\n").Replace('\r', '\n');
            return html.Replace("\n", "<br>" + Environment.NewLine);
        }

        protected string GenerateEvalHeaderMessage()
        {
            return "<p>" + Unbr(Properties.Resources.ThisIsAnEval) + "</p>";
        }

        /// <summary>
        /// The errors, one a line.
        /// </summary>
        protected string FormatCommonErrors(ICollection<SCMLib.ServerSessions.Error> errors)
        {
            StringBuilder sb = new StringBuilder();
            foreach (SCMLib.ServerSessions.Error error in errors)
            {
                if (sb.Length > 0)
                    sb.Append("<br>");
                sb.Append(HttpUtility.HtmlEncode(error.ToString()));
            }
            return sb.ToString();
        }

        /// <summary>
        /// A table of the errors of every server; empty when no server has one.
        /// </summary>
        protected string GenerateErrorTable(IEnumerable<ReportData> rdList)
        {
            StringBuilder rows = new StringBuilder();
            foreach (ReportData rd in rdList)
            {
                if (rd.Errors == null)
                    continue;
                foreach (SCMLib.ServerSessions.Error error in rd.Errors)
                {
                    rows.Append("<TR><TD>").Append(HttpUtility.HtmlEncode(rd.ServerName))
                        .Append("</TD><TD>").Append(HttpUtility.HtmlEncode(error.Time.ToLocalTime().ToString()))
                        .Append("</TD><TD>").Append(Unbr(error.Text)).Append("</TD></TR>");
                }
            }
            if (rows.Length == 0)
                return string.Empty;

            StringBuilder sb = new StringBuilder();
            sb.Append("<P>").Append(Properties.Resources.STR_HTML_TABLE_ERRORS).Append("</P>");
            sb.Append("<TABLE class='errors' WIDTH='100%' BORDER=1 CELLSPACING=0 CELLPADDING=2>");
            sb.Append("<TR><TH>").Append(Properties.Resources.Server).Append("</TH><TH>Time</TH><TH>Error</TH></TR>");
            sb.Append(rows);
            sb.Append("</TABLE>");
            return sb.ToString();
        }

        /// <summary>
        /// How many objects each server had added, removed and modified, and the total.
        /// </summary>
        protected string BuildSummary(IEnumerable<ReportData> rdList)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<TABLE class='summary' BORDER=1 CELLSPACING=0 CELLPADDING=2>");
            sb.Append("<TR><TH>").Append(Properties.Resources.Server).Append("</TH><TH>Added</TH><TH>Removed</TH><TH>Modified</TH><TH>Total</TH></TR>");
            foreach (ReportData rd in rdList)
            {
                int added = 0, removed = 0, modified = 0, total = 0;
                foreach (SCChangeElem ce in rd.Changes)
                {
                    if (ce.ctChangeType == ChangeType.Add)
                        added++;
                    else if (ce.ctChangeType == ChangeType.Delete)
                        removed++;
                    else if (ce.ctChangeType == ChangeType.Modify)
                        modified++;
                    total++;
                }
                sb.AppendFormat("<TR><TD>{0}</TD><TD>{1}</TD><TD>{2}</TD><TD>{3}</TD><TD>{4}</TD></TR>",
                    HttpUtility.HtmlEncode(rd.ServerName), added, removed, modified, total);
            }
            sb.Append("</TABLE>");
            return sb.ToString();
        }
    }
}
