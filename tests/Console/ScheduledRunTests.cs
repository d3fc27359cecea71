/*
 * Tests the scheduled run from end to end. SetScheduledTaskInfo stores the command line that
 * CmdLineParser builds from the settings. A separate mono process then runs SCMConsole.exe with
 * the stored parameters, as the scheduler would. SmtpSink receives the mail for the
 * administrators, and the failed localhost snapshot's error travels in that mail and in an errors
 * file. AdminMailer reports a failure through LastError when nothing listens on the port. A
 * command line with an unknown option sends no mail and creates no server folder.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using EllaVanLib.TaskScheduler;
using SCMLib;
using Security.Tests.Reports;
using Xunit;

namespace Security.Tests.Console
{
    /// <summary>
    /// The scheduled run the settings window schedules, run through the start, and the mail
    /// it sends to the administrators.
    /// </summary>
    [Collection("TaskSchedulerStore")]
    public class ScheduledRunTests
    {
        /// <summary>
        /// Sends mail to localhost on the given port and saves into the test's own folder. The
        /// server list holds only localhost.
        /// </summary>
        private static CTaskInfo Settings(ConsoleData data, int smtpPort)
        {
            CTaskInfo info = new CTaskInfo(true);
            info.ServerList.Add("localhost");
            info.strSmtpServer = "localhost";
            info.nSmtpPort = smtpPort;
            info.strSmtpUser = "console@mail.local";
            info.lstAdminAddrs = new ArrayList(new[] { "admin@mail.local" });
            info.strLocalSavePath = data.Save;
            return info;
        }

        [Fact]
        public void TheScheduledCommandLineRunsTheCheckAndMailsItsSnapshotErrors()
        {
            using (ConsoleData data = new ConsoleData())
            using (SmtpSink smtp = new SmtpSink())
            {
                string error = string.Empty;
                // Stores the job under the given account; the call must report success.
                Assert.True(CScheduledTaskMaster.SetScheduledTaskInfo(CmdLineParser.GenerateCmdLine(Settings(data, smtp.Port)), true, "scheduler", "secret", ref error));

                // The program, as the scheduler starts it, with a home folder of the test's own: the
                // errors file goes into the personal folder, which Mono reads once per process.
                string home = Path.Combine(data.Root, "home");
                // A separate process, so the program starts as the scheduler would start it and
                // reads its home folder fresh.
                ProcessStartInfo start = new ProcessStartInfo("mono", "SCMConsole.exe " + CScheduledTaskMaster.GetScheduledTaskParameters());
                start.UseShellExecute = false;
                start.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
                // Pointing HOME into the test root keeps the errors file in a folder the test
                // removes.
                start.EnvironmentVariables["HOME"] = home;
                using (Process run = Process.Start(start))
                    Assert.True(run.WaitForExit(120000));

                SmtpSink.Mail mail = smtp.WaitFor(1).Single();
                Assert.Equal(new[] { "admin@mail.local" }, mail.To);
                // No WMI on this machine: the snapshot of localhost fails and its error goes with the report.
                Assert.Contains(mail.Parts, p => p.StartsWith("localhost: "));
                Assert.True(Directory.Exists(Path.Combine(data.Save, "localhost")));
                // The errors file under the test's home folder starts with the failed server's
                // entry.
                Assert.StartsWith("localhost: ", File.ReadAllText(home + StringResolver.ResolveString(-1268140368)));
            }
        }

        [Fact]
        public void AdminMailerTellsWhenTheMailCannotBeSent()
        {
            // Binding port 0 lets the system pick a free port. Stopping the listener leaves
            // nothing listening there, so the connection is refused.
            TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            int port = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            using (ConsoleData data = new ConsoleData())
            {
                AdminMailer mailer = new AdminMailer(Settings(data, port), "<p>report</p>");

                Assert.False(mailer.SendToAdmins());
                // A failed send leaves a non-empty reason.
                Assert.NotEqual(string.Empty, mailer.LastError);
            }
        }

        [Fact]
        public void ACommandLineWithAnUnknownOptionRunsNothing()
        {
            using (ConsoleData data = new ConsoleData())
            using (SmtpSink smtp = new SmtpSink())
            {
                CTaskInfo info = Settings(data, smtp.Port);
                // SplitCommandLine turns the string into the arguments Main receives; the added
                // unknown option must stop the whole run.
                AppStartup.Main(AppStartup.SplitCommandLine(CmdLineParser.GenerateCmdLine(info) + " -NOSUCH=1"));

                // Waits only a limited time for a mail that must not come.
                Assert.Empty(smtp.WaitFor(1, 1000));
                Assert.False(Directory.Exists(Path.Combine(data.Save, "localhost")));
            }
        }
    }
}
