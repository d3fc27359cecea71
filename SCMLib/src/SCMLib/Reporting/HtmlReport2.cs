/*
 * Builds HTML report text from the per-server change lists and errors collected in reportData.
 * Callers first add entries with AddReportData, then call BuildViewerReport, BuildEmailReport or
 * FillSrsReportFields. Each of these sums the changes across entries, builds a header of update
 * info, license notices and status text, adds the change table and summary only when there is at
 * least one change, and ends with a footer of audit info and an error table. The constructor's
 * commonErrors, edition and moName are shared by every builder. Each value placed in a table row
 * is HTML-encoded and has its newlines flattened by UnformatString.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using SCMLib.ServerSessions.Version0;
using EllaVanLib.DataBase;
using EllaVanLib.DataBase.SC;
using SCMLib.ApplicationHelpers;

namespace SCMLib.Reporting
{
    /// <summary>
    /// Helper class to build reports like Email or RRC.
    /// </summary>
    public class HtmlReport2 : Report2
    {
        //CAT-1439
        protected ICollection<SCMLib.ServerSessions.Error> commonErrors;

        //CAT-1502
        protected List<ReportData> reportData = new List<ReportData>();

        //CAT-1578
        protected EditionType edition;
        /// <summary>
        /// Used only by BuildReportFooter: combined with the product code for the audit lookup, and
        /// converted to its normal form for display.
        /// </summary>
        protected string moName;

        /// <summary>
        /// CAT-1578
        /// </summary>
        public HtmlReport2(ICollection<SCMLib.ServerSessions.Error> commonErrors, EditionType edition, string moName)
        {
            // The collection is kept as passed; EmailReportHeader reads its Count, so it must not
            // be null when an email report is built.
            this.commonErrors = commonErrors;
            this.edition = edition;
            this.moName = moName;
        }
        //CAT-1502; CAT-1419

        public void AddReportData(IEnumerable<SCChangeElem> changesList,
            ICollection<SCMLib.ServerSessions.Error> errors, string serverName, bool firstReport)
        {
            // Each call appends one entry, so the order of calls sets the order of rows in the
            // table.
            ReportData rd = new ReportData();
            rd.Changes = changesList;
            rd.Errors = errors;
            rd.ServerName = serverName;
            rd.FirstReport = firstReport;

            // Duplicate calls are not merged; the same server added twice produces its rows twice.
            reportData.Add(rd);
        }

        /// <summary>
        /// Sets only Header and Footer on the parameters. The footer is built with isFirstReport
        /// false, so the audit info is always attempted.
        /// </summary>
        public void FillSrsReportFields(sessioninterfaces.SubscriptionMailParameters smp)
        {
            StringBuilder sb = new StringBuilder();

            smp.Header = BuildSrsHeader();
            smp.Footer = BuildReportFooter(false, this.reportData);
        }

        /// <summary>
        /// Builds the whole report for the Viewer.
        /// </summary>
        public StringBuilder BuildViewerReport()
        {
            // Changes are counted by copying each enumerable into a list. BuildReportBody4
            // enumerates rd.Changes again, so each sequence must yield the same items on a second
            // pass.
            StringBuilder sb = new StringBuilder();
            int changesCount = 0;

            foreach (ReportData rd in reportData)
            {
                changesCount += new List<SCChangeElem>(rd.Changes).Count;
            }

            // The header template's {0} placeholder is filled with an empty string here; the email
            // builder calls the template without a format argument.
            sb.Append(String.Format(CommandTemplates.GetHtmlHeader(), string.Empty));
            sb.Append(CommandTemplates.GetViewerBodyStart());
            // The flag selects between the admin text and the no-changes text at the end of the
            // header.
            sb.Append(ViewerReportHeader(changesCount > 0));
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);

            // Example: two servers with 0 and 3 changes give changesCount 3, so the table lists
            // the 3 rows. Only when every entry is empty are the table and summary left out.
            if (changesCount > 0)
            {
                sb.Append(BuildlReportTable(reportData));
                sb.Append(Environment.NewLine);
                sb.Append(BuildSummary(reportData));
                sb.Append(Environment.NewLine);
            }

            // Viewer reports always pass false, so audit info is attempted even when an entry is
            // flagged FirstReport.
            sb.Append(BuildReportFooter(false, reportData));
            sb.Append(CommandTemplates.GetBodyEnd());
            sb.Append(CommandTemplates.GetHtmlEnd());

            return sb;
        }

        /// <summary>
        /// Builds the whole report to be sent with email.
        /// </summary>
        public StringBuilder BuildEmailReport()
        {
            StringBuilder sb = new StringBuilder();
            // These flags are ORed across all entries: one entry marked first, or one entry with
            // errors, is enough to set them.
            bool isFirstReport = false;
            int changesCount = 0;
            bool hasServerErrors = false;

            foreach (ReportData rd in reportData)
            {
                if (rd.FirstReport)
                    isFirstReport = true;

                // rd.Errors is dereferenced, so every entry added must carry a non-null error
                // collection.
                if (rd.Errors.Count > 0)
                    hasServerErrors = true;

                changesCount += new List<SCChangeElem>(rd.Changes).Count;
            }

            sb.Append(CommandTemplates.GetHtmlHeader());
            sb.Append(CommandTemplates.GetEmailBodyStart());
            // Server errors and the change flag together decide the status and admin lines in the
            // header.
            sb.Append(EmailReportHeader(hasServerErrors, changesCount > 0));
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);

            if (changesCount > 0)
            {
                sb.Append(BuildlReportTable(reportData));
                sb.Append(Environment.NewLine);
                sb.Append(BuildSummary(reportData));
                sb.Append(Environment.NewLine);
            }

            // A first report suppresses the audit info in the footer. Entries keep that effect for
            // the whole email even if only one of them is first.
            sb.Append(BuildReportFooter(isFirstReport, reportData));
            sb.Append(CommandTemplates.GetBodyEnd());
            sb.Append(CommandTemplates.GetHtmlEnd());

            return sb;
        }

        /// <summary>
        /// Builds report header html
        /// </summary>
        protected string EmailReportHeader(bool hasServerErrors, bool hasChanges)
        {
            // Sections are appended in a fixed order: update notice, evaluation or license
            // notices, the automated-message line, common errors, then the status line and the
            // admin or no-changes text.
            StringBuilder sb = new StringBuilder();

            // CAT-1419
            string update;
            // If building the update info throws, the failure is traced and the notice is skipped,
            // so the rest of the header is still built.
            try
            {
                update = EllaVanLib.Updater.GenerateUpdateInfo(EllaVanLib.About.title, EllaVanLib.About.productCode, EllaVanLib.About.version, "helppage.aspx?pid=53");
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo("Failed to generate version info before email report generation, exception: {0}", e);
                update = null;
            }

            if (!String.IsNullOrEmpty(update))
            {

                sb.Append( Unbr(update));
                sb.Append(Environment.NewLine);
            }

            // Full-edition evaluation licenses get the evaluation message. The next block covers
            // full-edition non-evaluation licenses, so at most one of the two runs.
            if (Globals.Edition == EditionType.FullEdition && Globals.LicenseHelper(false).IsEval())
            {
                sb.Append(GenerateEvalHeaderMessage());
                sb.Append(Environment.NewLine);
                sb.Append(Environment.NewLine);
            }

            //Type-13-2010_start
            if (Globals.Edition == EditionType.FullEdition && Globals.LicenseHelper(false) != null && !Globals.LicenseHelper(false).IsEval())
            {
                string strSupp = Globals.LicenseHelper(false).GenSupportExpireInfo(Environment.NewLine);
                if (!String.IsNullOrEmpty(strSupp))
                {
                    sb.Append( Unbr(strSupp));
                    sb.Append(Environment.NewLine);
                    sb.Append(Environment.NewLine);
                }

                int nDaysLicenseLeft = Globals.LicenseHelper(false).GetDaysLicenseLeft();
                // The days-left warning shows at 10 or fewer days. With 10 left it appears, with
                // 11 it does not, and zero or negative values also show it.
                if (nDaysLicenseLeft <= 10)
                {
                    sb.Append(String.Format(Properties.Resources.STR_DAYS_LICENSE_LEFT, nDaysLicenseLeft));
                    sb.Append(Environment.NewLine);
                    sb.Append(Environment.NewLine);
                }
            }
            //Type-13-2010_end
            sb.Append(String.Format(Properties.Resources.ThisIsAnAutomat, Funcs.GetServer()));
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);


            // Common errors are formatted into the error resource text whenever any exist,
            // independent of per-server errors.
            if (this.commonErrors.Count > 0)
            {
                sb.AppendFormat(Properties.Resources.STR_MAIL_BODY_ERR, FormatCommonErrors(commonErrors));
                sb.Append(Environment.NewLine);
            }

            // Success only when there are no server errors and no common errors. With only common
            // errors, neither success nor warning is written; the error text above stands alone.
            if (!hasServerErrors && this.commonErrors.Count == 0)
            {
                sb.Append(Properties.Resources.STR_MAIL_BODY_SUCCESS);
                sb.Append(Environment.NewLine);
            }
            else if (hasServerErrors)
            {
                sb.Append(Properties.Resources.STR_MAIL_BODY_WARNING);
                sb.Append(Environment.NewLine);
            }

            if (hasChanges)
            {
                // The admin text depends on the edition passed to the constructor, while the
                // license sections above use Globals.Edition.
                if (edition == EditionType.FullEdition)
                {
                    sb.Append(Properties.Resources.STR_MAIL_BODY_ADMIN_FULL);
                }
                else
                {
                    sb.Append(Properties.Resources.STR_MAIL_BODY_ADMIN_FREE);
                }
            }
            else
            {
                sb.Append(Properties.Resources.STR_MAIL_BODY_NOCHANGES);
            }

            return sb.ToString();
        }


        /// <summary>
        /// Builds the header for the Viewer report.
        /// </summary>
        protected string ViewerReportHeader(bool hasChanges)
        {
            // Same sequence as the email header except that there is no automated-message line, no
            // common-error text and no success or warning status; only the change flag affects its
            // end.
            StringBuilder sb = new StringBuilder();

            // CAT-1419
            string update;
            // Same fallback as the email header: a failure is traced and the update notice is
            // omitted.
            try
            {
                update = EllaVanLib.Updater.GenerateUpdateInfo(EllaVanLib.About.title, EllaVanLib.About.productCode, EllaVanLib.About.version, "helppage.aspx?pid=53");
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo("Failed to generate version info before email report generation, exception: {0}", e);
                update = null;
            }

            if (!String.IsNullOrEmpty(update))
            {

                sb.Append( Unbr(update));
                sb.Append(Environment.NewLine);
            }

            if (Globals.Edition == EditionType.FullEdition && Globals.LicenseHelper(false).IsEval())
            {
                sb.Append(GenerateEvalHeaderMessage());
                sb.Append(Environment.NewLine);
                sb.Append(Environment.NewLine);
            }

            //Type-13-2010_start
            if (Globals.Edition == EditionType.FullEdition && Globals.LicenseHelper(false) != null && !Globals.LicenseHelper(false).IsEval())
            {
                string strSupp = Globals.LicenseHelper(false).GenSupportExpireInfo(Environment.NewLine);
                if (!String.IsNullOrEmpty(strSupp))
                {
                    sb.Append( Unbr(strSupp));
                    sb.Append(Environment.NewLine);
                    sb.Append(Environment.NewLine);
                }

                int nDaysLicenseLeft = Globals.LicenseHelper(false).GetDaysLicenseLeft();
                // Same threshold as the email header: 10 or fewer days left adds the warning.
                if (nDaysLicenseLeft <= 10)
                {
                    sb.Append(String.Format(Properties.Resources.STR_DAYS_LICENSE_LEFT, nDaysLicenseLeft));
                    sb.Append(Environment.NewLine);
                    sb.Append(Environment.NewLine);
                }
            }
            //Type-13-2010_end

            if (hasChanges)
            {
                if (edition == EditionType.FullEdition)
                {
                    sb.Append(Properties.Resources.STR_MAIL_BODY_ADMIN_FULL);
                }
                else
                {
                    sb.Append(Properties.Resources.STR_MAIL_BODY_ADMIN_FREE);
                }
            }
            else
            {
                sb.Append(Properties.Resources.STR_MAIL_BODY_NOCHANGES);
            }

            return sb.ToString();
        }

        /// <summary>
        /// CAT-1615
        /// </summary>
        protected string BuildSrsHeader()
        {
            // Holds only the update notice and the license notices; nothing here depends on
            // changes or errors, since FillSrsReportFields passes no such state.
            StringBuilder sb = new StringBuilder();

            // CAT-1419
            string update;
            try
            {
                update = EllaVanLib.Updater.GenerateUpdateInfo(EllaVanLib.About.title, EllaVanLib.About.productCode, EllaVanLib.About.version, "helppage.aspx?pid=53");
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo("Failed to generate version info before email report generation, exception: {0}", e);
                update = null;
            }

            if (!String.IsNullOrEmpty(update))
            {

                sb.Append( Unbr(update));
                sb.Append(Environment.NewLine);
            }

            // Same evaluation branch as the other headers, placed before the support-expiry block.
            if (Globals.Edition == EditionType.FullEdition && Globals.LicenseHelper(false).IsEval())
            {
                sb.Append(GenerateEvalHeaderMessage());
                sb.Append(Environment.NewLine);
                sb.Append(Environment.NewLine);
            }

            //Type-13-2010_start
            if (Globals.Edition == EditionType.FullEdition && Globals.LicenseHelper(false) != null && !Globals.LicenseHelper(false).IsEval())
            {
                string strSupp = Globals.LicenseHelper(false).GenSupportExpireInfo(Environment.NewLine);
                if (!String.IsNullOrEmpty(strSupp))
                {
                    sb.Append( Unbr(strSupp));
                    sb.Append(Environment.NewLine);
                    sb.Append(Environment.NewLine);
                }

                int nDaysLicenseLeft = Globals.LicenseHelper(false).GetDaysLicenseLeft();
                if (nDaysLicenseLeft <= 10)
                {
                    sb.Append(String.Format(Properties.Resources.STR_DAYS_LICENSE_LEFT, nDaysLicenseLeft));
                    sb.Append(Environment.NewLine);
                    sb.Append(Environment.NewLine);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Builds report footer html
        /// </summary>
        /// <param name="isFirstReport">True if this is the first report, so no audit info is added</param>
        /// <param name="rdList">Report data used to build the error table</param>
        /// <returns>Report footer</returns>

        //CAT-1502: isFirstReport
        protected string BuildReportFooter(bool isFirstReport, IEnumerable<ReportData> rdList)
        {
            // Footer order: audit info (not for first reports), the delivery note for the full
            // edition, the error table if not empty, then a horizontal line and the admin footer
            // text.
            StringBuilder sb = new StringBuilder();

            // Audit info is fetched only for non-first reports, and a failure is traced without
            // stopping the footer.
            if (!isFirstReport)
            {
                //CAT-1578
                try
                {
                    // The lookup gets the edition flag, a key made from the product code and
                    // moName, the STR_COMM_VER resource text, an empty argument, and the decoded
                    // display name of moName.
                    string reportsAuditInfo =
                        EllaVanLib.DB_Utils.GetReportsInfo2(
                        edition == EditionType.FullEdition,
                        SCMLib.ApplicationHelpers.Funcs.Combine(EllaVanLib.About.productCode, this.moName),
                        Properties.Resources.STR_COMM_VER, string.Empty,
                        sessioninterfaces.Shared_Methods.ConvertEncodedManObjNameToNormal(this.moName));

                    sb.Append(Unbr(reportsAuditInfo));
                    sb.Append(Environment.NewLine);
                    sb.Append(Environment.NewLine);
                }
                catch (Exception e)
                {
                    Tracer.TraceFormatInfo("Failed to call EllaVanLib.DB_Utils.GetReportsInfo2, exception: {0}", e);
                }
            }



            // Uses the constructor's edition, not Globals.Edition.
            if (edition == EditionType.FullEdition)
            {
                sb.Append(Properties.Resources.YouCanModifyDelivery);
                sb.Append(Environment.NewLine);
                sb.Append(Environment.NewLine);
            }

            //CAT1502
            string errorNote = GenerateErrorTable(rdList);
            // The error table is built from the same entry list as the body, so errors from every
            // added server are considered.
            if (!String.IsNullOrEmpty(errorNote))
            {
                sb.Append(errorNote);
                sb.Append(Environment.NewLine);
            }

            //CAT-1578
            sb.Append(Properties.Resources.HorizonatalLine);
            // The horizontal line and admin footer always close the footer, whatever came before.
            sb.Append(Environment.NewLine);
            sb.Append(Properties.Resources.STR_MAIL_BODY_ADMIN_FOOTER);

            return sb.ToString();
        }

        //CAT-1502
        protected string BuildlReportTable(IEnumerable<ReportData> rdList)
        {
            // Converts the StringBuilder from BuildReportBody4 into the string form the report
            // builders append.
            return BuildReportBody4(rdList).ToString();

        }
        /// <summary>
        /// Builds the body for the report.
        /// CAT-1502
        /// </summary>
        private StringBuilder BuildReportBody4(IEnumerable<ReportData> rdList)
        {
            StringBuilder sb = new StringBuilder();
            // Seven header columns; GenerateChangeRow4 must write its cells in this same order:
            // type, who, when, server, object, path, details.
            sb.Append("<TABLE page-break-inside: auto WIDTH='100%' style='table-layout: fixed' CELLSPACING=0 CELLPADDING=0 BORDER=0> ");
            sb.Append("<TBODY>");
            sb.Append("<THEAD DISPLAY: table - header - group> ");
            sb.Append("<TR BGCOLOR='#176394' class='reportheader'>");
            sb.Append("<TH BGCOLOR='#02385E' class='col_left' WIDTH='120'>Type</TH>");
            sb.Append("<TH WIDTH='120'>Changed By</TH>");
            sb.Append("<TH WIDTH='120'>When</TH>");
            sb.Append("<TH WIDTH='100'>Server</TH>");
            sb.Append("<TH WIDTH='100'>Object</TH>");
            sb.Append("<TH WIDTH='500'>Object Path</TH>");
            sb.Append("<TH BGCOLOR='#02385E' class='col_right' WIDTH='500'>Change Details</TH>");
            sb.Append("</TR>");
            sb.Append("</THEAD>");

            // A single counter runs across all entries, so row striping continues between servers.
            // Example: server A with 3 changes uses indices 0 to 2, and server B starts at 3.
            int nChangeIndex = 0;

            foreach (ReportData rd in rdList)
            {
                string serverName = rd.ServerName;

                // Every change of every entry becomes one row, in entry order and then in
                // enumeration order.
                foreach (SCChangeElem sce in rd.Changes)
                {
                    sb.Append(GenerateChangeRow4(sce, serverName, nChangeIndex));
                    nChangeIndex++;

                }
            }
            sb.Append("</TBODY>");
            sb.Append("</TABLE>");

            return sb;
        }

        /// <summary>
        /// CAT-1502
        /// </summary>
        private string GenerateChangeRow4(SCChangeElem ce, string serverName, int nRowIndex)
        {
            StringBuilder sb = new StringBuilder();

            string unknown = Properties.Resources.STR_COMM_VER;

            // The two colours swap on each row: the first cells use evenCol1Bg and the path and
            // details cells use evenCol2Bg, giving a checkered pattern across even and odd rows.
            string evenCol1Bg = nRowIndex % 2 == 0 ? "#FCD6AE" : "#FCE7D7";
            string evenCol2Bg = nRowIndex % 2 == 0 ? "#FCE7D7" : "#FCD6AE";

            sb.Append("<TR page-break-inside: avoid; page-break-after: auto BGCOLOR='" + evenCol1Bg + "'>");

            if (ce.ctChangeType == ChangeType.Add)
            {
                sb.Append("<TD class='col_left'>Object Added</TD>");
            }
            else if (ce.ctChangeType == ChangeType.Delete)
            {
                sb.Append("<TD class='col_left'>Object Removed</TD>");
            }
            else if (ce.ctChangeType == ChangeType.Modify)
            {
                sb.Append("<TD class='col_left'>Object Modified</TD>");
            }

            // Outside the full edition, the who and when cells show the STR_COMM_VER text instead
            // of real values.
            string lastModifiedBy = unknown;
            string lastModification = unknown;

            if (edition == EditionType.FullEdition)
            {
                lastModifiedBy = UnformatString(ce.GetWhoChangedString());

                //CAT-1610
                DateTime dt = ce.when.ToLocalTime();
                // The time is converted to local time and formatted with the current culture's
                // default DateTime format.
                lastModification = UnformatString(dt.ToString());
            }

            //Object Type; CAT-590
            string objectType = Properties.Resources.Unknown;
            // Missing object type or path falls back to the Unknown resource text rather than an
            // empty cell.
            if (!string.IsNullOrEmpty(ce.strObjectType))
                objectType = UnformatString(ce.strObjectType);

            //Object Path
            string objectPath = Properties.Resources.Unknown;
            if (!string.IsNullOrEmpty(ce.strObjectPath))
                objectPath = UnformatString(ce.strObjectPath);

            sb.Append(string.Concat(
                "<TD BGCOLOR='", evenCol1Bg, "'>", lastModifiedBy,
                "<TD BGCOLOR='", evenCol1Bg, "'>", lastModification,
                "<TD BGCOLOR='", evenCol1Bg, "'>", UnformatString(serverName),
                "<TD BGCOLOR='", evenCol1Bg, "'>", objectType,
                "<TD BGCOLOR='", evenCol2Bg, "'>", objectPath,
                "<TD BGCOLOR='", evenCol2Bg, "'>"));

            // Detail sentences are accumulated as paragraph fragments; encoded values go inside
            // them, so the literal tags added here stay as markup.
            string sDetailedInfo = string.Empty;

            foreach (SCChangeDetails cde in ce.arrDetails)
            {
                if (ce.ctChangeType == ChangeType.Modify)
                {
                    // Collection properties: when both values exist, the new one is stated against
                    // the old. Otherwise whichever is present is listed, and with both null
                    // nothing is added for this detail.
                    if (cde.bMulti)
                    {
                        if (cde.strOldVal != null && cde.strNewVal != null)
                            sDetailedInfo += String.Format("<p>The '{0}' collection contains {1} instead of {2}.", UnformatString(cde.strPropName), UnformatString(cde.strNewVal), UnformatString(cde.strOldVal));
                        else
                            if (cde.strOldVal != null)
                                sDetailedInfo += String.Format("<p>The '{0}' collection contains {1}.", UnformatString(cde.strPropName), UnformatString(cde.strOldVal));
                            else if (cde.strNewVal != null)
                                sDetailedInfo += String.Format("<p>The '{0}' collection contains {1}.", UnformatString(cde.strPropName), UnformatString(cde.strNewVal));
                    }
                    else
                    {
                        // Scalar properties have four cases. Example: old '1' with new '2' gives
                        // 'changed from '1' to '2''; old only gives 'previously had'; new only
                        // gives 'changed into'; neither gives 'had no value'.
                        if (cde.strOldVal != null && cde.strNewVal != null)
                            sDetailedInfo += String.Format("<p>The value of the '{0}' property changed from '{1}' to '{2}'.", UnformatString(cde.strPropName), UnformatString(cde.strOldVal), UnformatString(cde.strNewVal));
                        else if (cde.strOldVal != null)
                            sDetailedInfo += String.Format("<p>The '{0}' property previously had the value of '{1}'.", UnformatString(cde.strPropName), UnformatString(cde.strOldVal));
                        else if (cde.strNewVal != null)
                            sDetailedInfo += String.Format("<p>The value of the '{0}' property changed into '{1}'.", UnformatString(cde.strPropName), UnformatString(cde.strNewVal));
                        else
                            sDetailedInfo += String.Format("<p>The '{0}' property had no value.", UnformatString(cde.strPropName));
                    }
                }
                else if (ce.ctChangeType == ChangeType.Add)
                {
                    // Added objects list their new values and deleted objects their old values; a
                    // null value formats as empty text.
                    sDetailedInfo += String.Format("<p>'{0}' property: {1}", UnformatString(cde.strPropName), UnformatString(cde.strNewVal));
                }
                else if (ce.ctChangeType == ChangeType.Delete)
                {
                    sDetailedInfo += String.Format("<p>'{0}' property: {1}", UnformatString(cde.strPropName), UnformatString(cde.strOldVal));
                }
            }

            // With no detail text the cell shows the None resource. Add and Delete rows get a
            // caption before their details, while Modify rows do not.
            if (!String.IsNullOrEmpty(sDetailedInfo))
            {
                if (ce.arrDetails.Count != 0 && ce.ctChangeType != ChangeType.Modify)
                {
                    if (ce.ctChangeType == ChangeType.Add)
                    {
                        sb.Append(Properties.Resources.STR_ADD_IN_DETAIL_CAPTION);
                    }
                    else if (ce.ctChangeType == ChangeType.Delete)
                    {
                        sb.Append(Properties.Resources.STR_DEL_IN_DETAIL_CAPTION);
                    }
                }
                sb.Append(sDetailedInfo);
            }
            else
                sb.Append(Properties.Resources.None);

            sb.Append("</TD>");
            sb.Append("</TR>");
            return sb.ToString();
        }

        //CAT-1502
        private string UnformatString(string sArg)
        {
            // Encoding runs first so that the value's own angle brackets and ampersands display as
            // text, then newlines are flattened to spaces for the table cell.
            return HtmlToPlainText(HttpEncode(sArg));
        }

        private string HtmlToPlainText(string sArg)
        {
            string buff = sArg;
            // Null or empty input is returned unchanged, so a null value stays null and formats as
            // empty text.
            if (string.IsNullOrEmpty(buff)) return sArg;

            // Only the exact Environment.NewLine sequence is replaced; a lone line feed or
            // carriage return remains.
            buff = sArg.Replace(Environment.NewLine, " ");
            return buff;
        }

        private string HttpEncode(string sArg)
        {
            // Escapes characters such as <, >, & and quotes so that change values cannot break the
            // surrounding HTML.
            return System.Web.HttpUtility.HtmlEncode(sArg);
        }


    }

}
