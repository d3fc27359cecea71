/*
 * Sends real mail from the reporting library to SmtpSink, an SMTP server running in the test
 * process, and checks what arrives: the run's report, attachments for several admins, failed
 * sends, refused and accepted STARTTLS, and the subscription mail. Each test gets its own
 * ReportRepository and sink, and PointAt aims the profile's SMTP settings at the sink's port.
 * Failures come back as entries in an errors list or, for subscriptions, as warnings; only a
 * missing subscription library throws. The subscription test writes under HKLM and removes its key
 * in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using EllaVanLib.DataBase.SC;
using Microsoft.Win32;
using SCMLib;
using SCMLib.Impl;
using SCMLib.Reporting;
using SCMLib.ServerSessions;
using sessioninterfaces;
using Xunit;
using Res = SCMLib.Properties.Resources;

namespace Security.Tests.Reports
{
    public class MailTests
    {
        /// <summary>
        /// Admin addresses are appended, so they add to whatever the profile's list already holds.
        /// </summary>
        private static void PointAt(SCMLib.TaskInfo.Version2.CTaskInfo ti, SmtpSink sink, params string[] admins)
        {
            ti.SmtpServer = "127.0.0.1";
            ti.SmtpPort = sink.Port;
            ti.SmtpUserFrom = "monitor@localhost";
            ti.lstAdminAddrs.AddRange(admins);
        }

        // The run's e-mail report, built and sent as the collection run does it.
        [Fact]
        public void EmailReportOfTheRunArrivesAtTheAdministrator()
        {
            using (SmtpSink sink = new SmtpSink())
            using (ReportRepository repo = new ReportRepository(ReportRepository.TwoChanges()))
            {
                PointAt(repo.TaskInfo, sink, "admin@localhost");
                List<DataSaver> savers = new List<DataSaver> { repo.LastSaver };
                List<Error> errors = new List<Error>();

                // BuildReport2 writes its files under a tmp folder of the repository; the same
                // error list goes on to SendEmailReports, so a failure at either step ends up in
                // errors.
                List<EmailReport> reports = new ReportBuilder(repo.TaskInfo, Path.Combine(repo.Path, "tmp"), Globals.Edition).BuildReport2(savers, errors);
                new ReportSender(repo.TaskInfo, Globals.Edition).SendEmailReports(savers, reports, errors);

                // WaitFor returns once one mail has arrived or after ten seconds; Single then
                // fails if none or more than one came.
                SmtpSink.Mail mail = sink.WaitFor(1).Single();
                Assert.Empty(errors);
                Assert.Equal(new[] { "admin@localhost" }, mail.To);
                Assert.Equal(Res.STR_MAIL_FREE_SUBJ_ADMIN, mail.Subject);
                Assert.Contains("Service://Spooler", mail.Body);
                Assert.Contains("Service://NewSvc", mail.Body);
                Assert.Contains(string.Format(Res.ThisIsAnAutomat, Funcs.GetServer()), mail.Body);
            }
        }

        [Fact]
        public void EveryAttachmentGoesToEveryAddressAndEmptyAddressesAreSkipped()
        {
            using (SmtpSink sink = new SmtpSink())
            using (ReportRepository repo = new ReportRepository())
            {
                // The empty string between the two addresses must be skipped without failing the
                // send.
                PointAt(repo.TaskInfo, sink, "a@localhost", "", "b@localhost");
                string first = Path.Combine(repo.Path, "first.txt"), second = Path.Combine(repo.Path, "second.txt");
                File.WriteAllText(first, "first attachment");
                File.WriteAllText(second, "second attachment");
                CMailer mailer = new CMailer(repo.TaskInfo, "<P>body</P>");
                mailer.AddAttachment(first);
                // A null attachment is ignored, so each mail still carries two files.
                mailer.AddAttachment(null);
                mailer.AddAttachment(second);
                List<Error> errors = new List<Error>();

                mailer.SendMailToAdmins(errors);

                List<SmtpSink.Mail> mails = sink.WaitFor(2);
                Assert.Empty(errors);
                // Arrival order depends on the sending, so recipients are sorted before comparing;
                // each mail must have exactly one.
                Assert.Equal(new[] { "a@localhost", "b@localhost" }, mails.Select(m => m.To.Single()).OrderBy(a => a));
                foreach (SmtpSink.Mail m in mails)
                    Assert.Equal(new[] { "<P>body</P>", "first attachment", "second attachment" }, m.Parts.Select(p => p.Trim()));
            }
        }

        [Fact]
        public void SendingFailuresBecomeErrorsOfTheRun()
        {
            using (ReportRepository repo = new ReportRepository())
            {
                // no SMTP server in the profile
                repo.TaskInfo.SmtpUserFrom = "monitor@localhost";
                repo.TaskInfo.lstAdminAddrs.Add("admin@localhost");
                List<Error> errors = new List<Error>();
                new CMailer(repo.TaskInfo, "x").SendMailToAdmins(errors);
                Assert.Equal(Res.STR_ERR_MAIL_INFO_WASNOT_SPEC, errors.Single().Text);

                // a port where nothing listens
                TcpListener l = new TcpListener(IPAddress.Loopback, 0);
                l.Start();
                int port = ((IPEndPoint)l.LocalEndpoint).Port;
                l.Stop();
                repo.TaskInfo.SmtpServer = "127.0.0.1";
                repo.TaskInfo.SmtpPort = port;
                errors.Clear();
                new CMailer(repo.TaskInfo, "x").SendMailToAdmins(errors);
                // The error text is formatted with the address and the failure's message;
                // formatting with an empty message and trimming gives the fixed prefix, which is
                // all the test can rely on.
                Assert.StartsWith(string.Format(Res.STR_ERR_SEND_EMAIL_ERROR, "admin@localhost", "").TrimEnd(), errors.Single().Text);
                Assert.Equal(SeverityLevel.Error, errors.Single().Severity);
            }
        }

        [Fact]
        public void SslThatTheServerRefusesFailsAndLeavesTheCertificateCheckAsItWas()
        {
            using (SmtpSink sink = new SmtpSink())
            using (ReportRepository repo = new ReportRepository())
            {
                PointAt(repo.TaskInfo, sink, "admin@localhost");
                // A sink without a certificate never advertises STARTTLS and answers it with 454,
                // so an SSL send cannot go through.
                repo.TaskInfo.SmtpUseSSL = true;
                // The global callback is kept by reference to check that the mailer restores it
                // even when the send fails.
                System.Net.Security.RemoteCertificateValidationCallback before = ServicePointManager.ServerCertificateValidationCallback;
                List<Error> errors = new List<Error>();

                new CMailer(repo.TaskInfo, "x").SendMailToAdmins(errors);

                Assert.Single(errors);
                Assert.Empty(sink.WaitFor(1, 500));
                Assert.Same(before, ServicePointManager.ServerCertificateValidationCallback);
            }
        }

        // An untrusted server certificate: with the registry's consent (the default) the mail goes
        // anyway, the first attachment becoming the certificate notice; the other attachments stay
        // and the accept-all check is removed afterwards.
        [Fact]
        public void UntrustedCertificateIsAcceptedOnceWithTheNoticeAndAllAttachments()
        {
            // With a certificate the sink advertises STARTTLS and upgrades the connection; if the
            // client rejects the certificate, the sink ends the connection.
            using (SmtpSink sink = new SmtpSink(TestCertificate.Load()))
            using (ReportRepository repo = new ReportRepository())
            {
                PointAt(repo.TaskInfo, sink, "admin@localhost");
                repo.TaskInfo.SmtpUseSSL = true;
                string first = Path.Combine(repo.Path, "first.txt"), second = Path.Combine(repo.Path, "second.txt");
                File.WriteAllText(first, "first attachment");
                File.WriteAllText(second, "second attachment");
                CMailer mailer = new CMailer(repo.TaskInfo, "<P>body</P>");
                mailer.AddAttachment(first);
                mailer.AddAttachment(second);
                System.Net.Security.RemoteCertificateValidationCallback before = ServicePointManager.ServerCertificateValidationCallback;
                List<Error> errors = new List<Error>();

                mailer.SendMailToAdmins(errors);

                Assert.Empty(errors);
                List<string> parts = sink.WaitFor(1).Single().Parts;
                // Index 0 is the HTML body, 1 is the first attachment with the notice after its
                // text, and 2 is the second attachment, unchanged.
                Assert.Equal(3, parts.Count);
                Assert.StartsWith("first attachment", parts[1]);
                Assert.Contains(string.Format(Res.SMTP_SSL_CERT_ERROR, "127.0.0.1"), parts[1]);
                Assert.Equal("second attachment", parts[2].Trim());
                Assert.Same(before, ServicePointManager.ServerCertificateValidationCallback);
            }
        }

        /// <summary>
        /// The test sets the InstallLocation value under this key to choose the folder that
        /// Subscription.dll is loaded from.
        /// </summary>
        private const string CoreKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{BD0783A9-425D-4906-81C3-2BEB9CE468B3}";

        // The subscription mail goes out through Subscription.dll from the core folder.
        [Fact]
        public void SubscriptionMailReachesTheSubscribersAndFailuresComeBackAsWarnings()
        {
            string mo = "mo" + Guid.NewGuid().ToString("N");
            string storage = Shared_Methods.GetConfigurationStoragePath();
            // Cleanup deletes the whole storage folder only if this test created it; otherwise it
            // deletes just the folder of the subscription file.
            bool storageExisted = Directory.Exists(storage);
            string subscriptionFile = Shared_Methods.GetProviderSubscriptionFilePath(mo, DirectoryMode.OpenOrCreate, eSessionProvider.psActiveDirectory);
            // The test assembly's own folder, taken from CodeBase, serves as the core folder that
            // holds Subscription.dll.
            string core = Path.GetDirectoryName(new Uri(typeof(MailTests).Assembly.CodeBase).LocalPath);
            using (SmtpSink sink = new SmtpSink())
            using (ReportRepository repo = new ReportRepository())
            {
                try
                {
                    PointAt(repo.TaskInfo, sink);
                    repo.TaskInfo.profileName = mo;
                    // One valid recipient and one invalid one: only the first must get the mail,
                    // and the second must come back as a warning.
                    File.WriteAllText(subscriptionFile, "<Subscription><Recipient>sub@localhost</Recipient><Recipient>not an address</Recipient></Subscription>");
                    ReportSender sender = new ReportSender(repo.TaskInfo, Globals.Edition);
                    string[] warnings;

                    // a core folder without Subscription.dll
                    using (RegistryKey key = Registry.LocalMachine.CreateSubKey(CoreKey))
                        key.SetValue("InstallLocation", repo.Path);
                    // A folder without the library makes SendSubscription throw
                    // FileNotFoundException, and no mail is sent.
                    Assert.Throws<FileNotFoundException>(() => sender.SendSubscription(repo.TaskInfo, out warnings));
                    Assert.Empty(sink.WaitFor(1, 200));

                    using (RegistryKey key = Registry.LocalMachine.CreateSubKey(CoreKey))
                        key.SetValue("InstallLocation", core);
                    sender.SendSubscription(repo.TaskInfo, out warnings);

                    SmtpSink.Mail mail = sink.WaitFor(1).Single();
                    Assert.Equal(new[] { "sub@localhost" }, mail.To);
                    Assert.Equal("Ellavan Auditor: " + mo, mail.Subject);
                    Assert.StartsWith("not an address: ", warnings.Single());
                }
                finally
                {
                    // Passing false means no exception is thrown if the key is already gone.
                    Registry.LocalMachine.DeleteSubKeyTree(CoreKey, false);
                    Directory.Delete(storageExisted ? Path.GetDirectoryName(subscriptionFile) : storage, true);
                }
            }
        }
    }
}
