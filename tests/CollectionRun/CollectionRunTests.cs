using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using SCMLib;
using SCMLib.Impl;
using SCMLib.TaskInfo;
using Security.Tests.Reports;
using Xunit;
using Res = SCMLib.Properties.Resources;
using V2 = SCMLib.TaskInfo.Version2;

namespace Security.Tests.CollectionRun
{
    /// <summary>
    /// The collection run from its start (CollectionRun.exe's Main), with a profile that names
    /// this machine and mails to an SMTP server on this machine.
    /// </summary>
    [Collection("TaskSchedulerStore")]
    public class CollectionRunTests
    {
        private static int Start(params string[] args)
        {
            MethodInfo main = Assembly.Load("CollectionRun").EntryPoint;
            return (int)main.Invoke(null, new object[] { args });
        }

        private static V2.CTaskInfo Profile(string name, string repository, SmtpSink sink, string servers)
        {
            string line = (servers == null ? "" : "-SEVER=" + servers + ";") + "-SSERV=127.0.0.1;-SPORT=" + sink.Port + ";-EMAL=admin@localhost;-HSTP=" + Uri.EscapeDataString(repository);
            V2.CTaskInfo ti = TaskInfoLoader.LoadTaskInfoFromArgs(line);
            ti.profileName = name;
            ti.SmtpUserFrom = "monitor@localhost";
            return ti;
        }

        private static void Save(V2.CTaskInfo ti)
        {
            Assert.True(TaskInfoLoader.SaveFromManagedObject(ti, ti.profileName));
        }

        private static void Remove(string name)
        {
            File.Delete(new CmdLineParser(Globals.Edition).GetXmlConfigPath(name));
        }

        // The run started as the scheduler starts it: every server goes through its collection
        // thread, a server this machine cannot identify (its LSA does not answer here) is an error
        // of the run, and the report of the run with its errors is mailed to the administrator.
        [Fact]
        public void TheRunStartedWithAProfileMailsItsReportWithTheErrorsOfItsServers()
        {
            using (TempDir tmp = new TempDir())
            using (SmtpSink sink = new SmtpSink())
            {
                Save(Profile("RunTest", tmp.Path, sink, "localhost"));
                try
                {
                    Assert.Equal(0, Start("-PROF=RunTest"));
                }
                finally
                {
                    Remove("RunTest");
                }

                SmtpSink.Mail mail = sink.WaitFor(1).Single();
                Assert.Equal(new[] { "admin@localhost" }, mail.To);
                string unreachable = string.Format(Res.STR_ERR_UNABLE_CONN_SERVER, "localhost", "");
                Assert.Contains(unreachable.Substring(0, unreachable.IndexOf("localhost") + "localhost".Length), mail.Body);
                Assert.Contains(Res.STR_ERR_NOT_FOUND_SERVERS, mail.Body);
            }
        }

        [Fact]
        public void AProfileThatCannotBeLoadedEndsTheStartWithoutARun()
        {
            Assert.Equal(1, Start("-PROF=NoSuchProfile"));
            Assert.Equal(1, Start("stray;-SEVER=localhost"));
        }

        [Fact]
        public void AProfileWithoutServersIsReportedAsHavingNoSuitableObject()
        {
            using (TempDir tmp = new TempDir())
            using (SmtpSink sink = new SmtpSink())
            {
                V2.CTaskInfo ti = Profile("Empty", tmp.Path, sink, null);

                new DataProcessor(ti, Globals.Edition) { WithAnalysis = true }.Run();

                SmtpSink.Mail mail = sink.WaitFor(1).Single();
                Assert.Contains(Res.STR_ERROR_NO_SUITABLE_OBJ_IN_CONFIG, mail.Body);
            }
        }

        // One thread at a time: the second server waits for the first, and each failure is its own error.
        [Fact]
        public void WithOneThreadEveryServerIsStillWalkedAndEachFailureIsReported()
        {
            using (TempDir tmp = new TempDir())
            using (SmtpSink sink = new SmtpSink())
            {
                V2.CTaskInfo ti = Profile("OneThread", tmp.Path, sink, "localhost," + Environment.MachineName);
                ti.ThreadLimits = new ThreadLimits();
                ti.ThreadLimits.MaxThreads = 1;

                new DataProcessor(ti, Globals.Edition) { WithAnalysis = true }.Run();

                string body = sink.WaitFor(1).Single().Body;
                Assert.Contains("localhost", body);
                Assert.Contains(Environment.MachineName, body);
            }
        }

        // No mail when the run is not to analyse: the threads only collect.
        [Fact]
        public void WithoutAnalysisNothingIsReported()
        {
            using (TempDir tmp = new TempDir())
            using (SmtpSink sink = new SmtpSink())
            {
                new DataProcessor(Profile("Quiet", tmp.Path, sink, "localhost"), Globals.Edition).Run();

                Assert.Empty(sink.WaitFor(1, 2000));
            }
        }
    }
}
