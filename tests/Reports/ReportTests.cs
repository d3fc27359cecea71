/*
 * Checks the HTML of change reports: the file ReportHelper writes for a range of stored sessions,
 * and the mail body HtmlReport2 builds from change records and errors, for both the free and the
 * full edition. The free edition puts a notice in place of who and when; the full edition shows
 * both and lists errors. Assertions search the raw HTML for resource strings and markup, so a
 * change in those texts or in the table layout shows up here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using EllaVanLib.DataBase;
using EllaVanLib.DataBase.SC;
using SCMLib;
using SCMLib.Reporting;
using SCMLib.ServerSessions;
using SCMLib.ServerSessions.Version0;
using Xunit;
using Res = SCMLib.Properties.Resources;

namespace Security.Tests.Reports
{
    public class ReportTests
    {
        private static string Notice
        {
            // The text the free edition writes into the who and when cells of the change table.
            get { return SCMLib.Properties.Resources.STR_COMM_VER; }
        }

        // The report for a range of sessions, as the report window asks for it.
        [Fact]
        public void ReportForTwoSessionsListsTheChangesOfTheChangesFile()
        {
            using (ReportRepository repo = new ReportRepository(ReportRepository.TwoChanges()))
            {
                string file = Path.Combine(repo.Path, "report.html");
                ReportHelper helper = new ReportHelper(ReportRepository.Server, repo.ServerDir, repo.TaskInfo);

                // The range 0 to 1 covers both stored sessions.
                helper.GenerateReport(ReportRepository.Server, repo.Sessions, 0, 1, file);

                string html = File.ReadAllText(file);
                // The pattern TH followed by a space or > counts header cells but not tags such as
                // THEAD; the total minus the summary's five must leave the change table's seven.
                Assert.Equal(7, Regex.Matches(html, "<TH[ >]").Count - 5); // the change table; the summary has 5
                Assert.Contains("Object Modified", html);
                Assert.Contains("Service://Spooler", html);
                Assert.Contains("The value of the 'Start Mode' property changed from 'Auto' to 'Manual'.", html);
                Assert.Contains("Object Added", html);
                Assert.Contains("Service://NewSvc", html);
                Assert.Contains("C:\\new.exe", html);
                // the free edition shows who and when as the commercial edition's
                Assert.DoesNotContain("alice", html);
                // Two changes, each with a who cell and a when cell, give four notice cells.
                Assert.Equal(4, Regex.Matches(html, Regex.Escape(">" + Notice + "<TD")).Count);
                Assert.Equal(100, helper.Percent);
            }
        }

        [Fact]
        public void AMissingChangesFileGivesAReportWithoutChanges()
        {
            using (ReportRepository repo = new ReportRepository(ReportRepository.TwoChanges()))
            {
                File.Delete(Path.Combine(repo.ServerDir, "changes.sccrch"));
                string file = Path.Combine(repo.Path, "report.html");

                // The indexes are reversed here, 1 to 0, and the report is still produced.
                new ReportHelper(ReportRepository.Server, repo.ServerDir, repo.TaskInfo).GenerateReport(ReportRepository.Server, repo.Sessions, 1, 0, file);

                string html = File.ReadAllText(file);
                Assert.Contains(SCMLib.Properties.Resources.STR_MAIL_BODY_NOCHANGES, html);
                Assert.DoesNotContain("<TABLE", html);
            }
        }

        // The full edition's report names who changed what and when; errors of the run and of the
        // servers are told and listed, and the report history is kept.
        [Fact]
        public void FullEditionMailReportShowsWhoAndWhenAndTheErrors()
        {
            string mo = "mo" + Guid.NewGuid().ToString("N");
            // The report history lives under this HKLM key, built from the product code and the
            // profile name; the unique name keeps runs apart, and the finally block removes the
            // key.
            string historyKey = EllaVanLib.Updater.GetKey(SCMLib.ApplicationHelpers.Funcs.Combine(EllaVanLib.About.productCode, mo));
            try
            {
                HtmlReport2 report = new HtmlReport2(new List<Error> { new Error(SeverityLevel.Error, "here", "no database") }, EditionType.FullEdition, mo);
                report.AddReportData(ReportRepository.TwoChanges(), new List<Error> { new Error(SeverityLevel.Warning, "srv", "event log full") }, "srv", false);

                string html = report.BuildEmailReport().ToString();

                Assert.Contains(">DOM\\alice<TD", html);
                Assert.Contains(">" + ReportRepository.Changed.ToLocalTime() + "<TD", html);
                Assert.DoesNotContain(Notice, html);
                // The error heading is matched only up to its {0} placeholder; the run error's
                // place follows in brackets, as in [here] no database.
                Assert.Contains(Res.STR_MAIL_BODY_ERR.Substring(0, Res.STR_MAIL_BODY_ERR.IndexOf("{0}")) + "[", html);
                Assert.Contains("here] no database", html);
                Assert.Contains(Res.STR_MAIL_BODY_WARNING, html);
                Assert.Contains("<TD>srv</TD>", html);
                Assert.Contains("event log full", html);
                Assert.Contains(Res.STR_MAIL_BODY_ADMIN_FULL, html);
                Assert.Contains(Res.YouCanModifyDelivery, html);
                Assert.Contains("This is the first report of " + mo, html);
                // Each build adds one entry to the history, so the second build counts one earlier
                // report.
                Assert.Contains("Reports of " + mo + " before this one: 1", report.BuildEmailReport().ToString());
            }
            finally
            {
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(historyKey, false);
            }
        }

        [Fact]
        public void FirstFreeReportWithoutChangesOrErrorsTellsSuccessAndNoChanges()
        {
            HtmlReport2 report = new HtmlReport2(new List<Error>(), EditionType.FreeEdition, "mo");
            report.AddReportData(new List<SCChangeElem>(), new List<Error>(), "srv", true);

            string html = report.BuildEmailReport().ToString();

            Assert.Contains(Res.STR_MAIL_BODY_SUCCESS, html);
            Assert.Contains(Res.STR_MAIL_BODY_NOCHANGES, html);
            Assert.DoesNotContain("<TABLE", html);
            Assert.DoesNotContain("Report history", html);
            Assert.DoesNotContain(Res.YouCanModifyDelivery, html);
        }
    }
}
