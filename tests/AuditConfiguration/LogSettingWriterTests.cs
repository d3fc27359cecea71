/*
 * Checks that LogSettingWriter turns each failed write of a log's size, retention or state into
 * one error that names the log and the setting, and that it carries on after each failure.
 */
using System.Collections.Generic;
using SCMLib.AuditConfigurator;
using Xunit;

namespace Security.Tests.AuditConfiguration
{
    public class LogSettingWriterTests
    {
        [Fact]
        public void EachFailedWriteOfALogSettingIsReportedAndTheRunGoesOn()
        {
            // The log settings are written through the Windows registry API (advapi32), which this
            // host lacks, so every write fails.
            List<SCMLib.ServerSessions.Error> errors = new List<SCMLib.ServerSessions.Error>();
            LogSettingWriter writer = new LogSettingWriter(new EventLogSettingsConfigurator(null), "localhost", errors);
            // An ETW channel is used, and its name opens every error text checked below.
            LogInfo log = new LogInfo { LogName = "Microsoft-Windows-TaskScheduler/Analytic", LogType = LogType.Etw, Size = 1024 };

            writer.OnInvalidSize(log, 0);
            // 7 * 86400 is seven days in seconds.
            writer.OnInvalidRetention(log, 7 * 86400, false);
            writer.OnInvalidState(log);

            // The errors come in call order: size, retention, state.
            Assert.Equal(3, errors.Count);
            Assert.StartsWith("Event log Microsoft-Windows-TaskScheduler/Analytic: size policy configuration failed", errors[0].Text);
            Assert.StartsWith("Event log Microsoft-Windows-TaskScheduler/Analytic: retention policy configuration failed", errors[1].Text);
            Assert.StartsWith("Event log Microsoft-Windows-TaskScheduler/Analytic: state configuration failed", errors[2].Text);
        }
    }
}
