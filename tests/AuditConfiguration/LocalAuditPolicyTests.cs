/*
 * Checks the legacy local audit policy configurator against a policy held in a text file of
 * Category=Option lines. The constructor makes a fresh folder and points LOCAL_POLICY_FILE at a
 * file in it, and Dispose clears the variable and deletes the folder. Tests write that file, then
 * call CheckLocalPolicy with either a LocalPolicyReader, which reports wanted settings not in
 * force, or a LocalPolicyWriter, which writes them. They then compare the warnings, errors and
 * resulting file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SCMLib;
using SCMLib.AuditConfigurator;
using Xunit;
using static EllaVanLib.Audit.Policy;

namespace Security.Tests.AuditConfiguration
{
    // The stand-in keeps this machine's audit policy in the file LOCAL_POLICY_FILE names; the tests
    // of this class share that setting and so run one after another.
    public class LocalAuditPolicyTests : IDisposable
    {
        /// <summary>
        /// The folder is unique per test instance, so no run sees another run's policy file.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "auditpol" + Guid.NewGuid().ToString("N"));
        private readonly string store;
        private readonly AuditPolicyList apl = new AuditPolicyList();

        public LocalAuditPolicyTests()
        {
            Directory.CreateDirectory(dir);
            store = Path.Combine(dir, "LocalPolicy.txt");
            // The variable is set in the constructor, so every configurator created during the
            // test uses this file.
            Environment.SetEnvironmentVariable("LOCAL_POLICY_FILE", store);
        }

        public void Dispose()
        {
            // The variable is cleared before the folder goes, so nothing later is left pointing
            // into a deleted folder.
            Environment.SetEnvironmentVariable("LOCAL_POLICY_FILE", null);
            Directory.Delete(dir, true);
        }

        private AuditState Wanted(string category, AuditEventOption option)
        {
            // Looks up the category GUID by its display name.
            return new AuditState(apl.GetCategoryByCategoryName(category), option);
        }

        // The category and option of each policy line (an option can have two names).
        private static KeyValuePair<string, AuditEventOption>[] Policy(params string[] lines)
        {
            // Each line is split on '=' and its right side parsed as an option, so policies
            // compare by value and not by spelling. A line without '=' would throw here.
            return lines.Select(l => l.Split('=')).Select(p => new KeyValuePair<string, AuditEventOption>(p[0], (AuditEventOption)Enum.Parse(typeof(AuditEventOption), p[1]))).ToArray();
        }

        private List<string> Check(LocalPolicyConfigurator lpc, IList<AuditState> wanted, List<SCMLib.ServerSessions.Error> errors)
        {
            List<string> warnings = new List<string>();
            // The reader adds one warning per wanted setting not in force, and puts settings it
            // could not check into errors.
            lpc.CheckLocalPolicy(wanted, new LocalPolicyReader(lpc, "localhost", warnings, errors));
            return warnings;
        }

        [Fact]
        public void CheckReportsMissingCategoriesAndAutoConfigurationSetsThem()
        {
            File.WriteAllLines(store, new[] { "AuditCategorySystem=Success", "AuditCategoryAccountManagement=Success", "AuditCategoryPolicyChange=Failure" });
            LegacyAuditPolicyAutoConfigurator lpc = new LegacyAuditPolicyAutoConfigurator();
            // The settings are wanted as SuccessAudit, while Policy() compares by value, so the
            // file may spell them as Success.
            List<AuditState> wanted = new List<AuditState> { Wanted("Process Tracking", AuditEventOption.SuccessAudit), Wanted("Logon Events", AuditEventOption.SuccessAudit) };
            List<LogInfo> logs = new List<LogInfo> { new LogInfo { LogName = "Security", LogType = LogType.Classic, Size = 0 } };

            List<string> missing = Check(lpc, wanted, new List<SCMLib.ServerSessions.Error>());
            // Neither Process Tracking nor Logon Events is in the file, and the warnings follow
            // the order of wanted.
            Assert.Equal(2, missing.Count);
            Assert.Contains("'Process Tracking'", missing[0]);
            Assert.Contains("'Logon Events'", missing[1]);

            List<SCMLib.ServerSessions.Error> errors = new List<SCMLib.ServerSessions.Error>();
            // The run writes the policy and also checks the Security log settings listed in logs.
            // errors gathers the problems of both.
            bool ok = new AuditPolicyAutoConfigurator(null, wanted, logs).DoAutoConfiguration(false, false, errors);

            List<SCMLib.ServerSessions.Error> recheckErrors = new List<SCMLib.ServerSessions.Error>();
            Assert.Empty(Check(lpc, wanted, recheckErrors));
            Assert.Empty(recheckErrors);
            // Each category is written under its own name; the others stay as they were.
            Assert.Equal(Policy("AuditCategorySystem=Success", "AuditCategoryAccountManagement=Success", "AuditCategoryPolicyChange=Failure",
                "AuditCategoryDetailedTracking=Success", "AuditCategoryLogon=Success"), Policy(File.ReadAllLines(store)));
            // The log settings sit in the Windows registry (advapi32), which this host lacks: each
            // check of size and retention, while configuring and in the final check, is reported
            // and the run still finishes.
            Assert.False(ok);
            // Four errors, all about the Security log and none about the policy.
            Assert.Equal(4, errors.Count);
            Assert.All(errors, e => Assert.StartsWith("Event log Security:", e.Text));
        }

        [Fact]
        public void PartialSettingDoesNotPassAndWiderSettingDoes()
        {
            LegacyAuditPolicyAutoConfigurator lpc = new LegacyAuditPolicyAutoConfigurator();
            List<SCMLib.ServerSessions.Error> errors = new List<SCMLib.ServerSessions.Error>();
            // Object Access holds only Success, while Policy Change holds SuccessAndFailure.
            File.WriteAllLines(store, new[] { "AuditCategoryObjectAccess=Success", "AuditCategoryPolicyChange=SuccessAndFailure" });

            // Success alone does not cover a wanted SuccessAndFailure, which gives one warning.
            // SuccessAndFailure does cover a wanted Success, which gives none.
            Assert.Single(Check(lpc, new[] { Wanted("Object Access", AuditEventOption.SuccessAndFailure) }, errors));
            Assert.Empty(Check(lpc, new[] { Wanted("Policy Change", AuditEventOption.Success) }, errors));
            Assert.Empty(errors);
        }

        [Fact]
        public void UnreadablePolicyIsReportedAsCheckErrorNotAsMissingSetting()
        {
            // A line without '=' cannot be parsed, so the check cannot tell whether System Events
            // is set.
            File.WriteAllLines(store, new[] { "not a policy line" });
            LegacyAuditPolicyAutoConfigurator lpc = new LegacyAuditPolicyAutoConfigurator();
            List<SCMLib.ServerSessions.Error> errors = new List<SCMLib.ServerSessions.Error>();

            // Not knowing is not counted as missing: there is no warning, and one error names the
            // category.
            Assert.Empty(Check(lpc, new[] { Wanted("System Events", AuditEventOption.Success) }, errors));
            Assert.Single(errors);
            Assert.Contains("'System Events'", errors[0].Text);
        }

        [Fact]
        public void FailedWriteIsReportedAndTheNextSettingIsStillWritten()
        {
            // The store cannot be written: its name is taken by a folder.
            Directory.CreateDirectory(store);
            LegacyAuditPolicyAutoConfigurator lpc = new LegacyAuditPolicyAutoConfigurator();
            List<SCMLib.ServerSessions.Error> errors = new List<SCMLib.ServerSessions.Error>();
            // Both settings go to one writer, and the first failed write does not stop the second.
            lpc.CheckLocalPolicy(new[] { Wanted("Account Management", AuditEventOption.Success), Wanted("Privilege Use", AuditEventOption.Failure) },
                new LocalPolicyWriter(lpc, "localhost", errors));
            // There is one error per failed write, in the order the settings were given.
            Assert.Equal(2, errors.Count);
            Assert.Contains("'Account Management'", errors[0].Text);
            Assert.Contains("'Privilege Use'", errors[1].Text);
        }
    }
}
