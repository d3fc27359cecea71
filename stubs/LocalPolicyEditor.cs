/*
 * Stand-in for LocalPolicyEditor, the host that reads and writes the legacy audit policy of a
 * computer through its LSA policy object. This one keeps this machine's audit policy in a text
 * file, one "category=option" line per category (AuditEventType and AuditEventOption names; a
 * category without a line has no auditing). The file is named by the LOCAL_POLICY_FILE environment
 * setting, or is LocalPolicy.txt beside this assembly. Only this machine can be opened; other
 * computers cannot be reached (error 53). Reads need POLICY_VIEW_AUDIT_INFORMATION, writes
 * POLICY_SET_AUDIT_REQUIREMENTS, as the LSA asks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using static EllaVanLib.Audit.Policy;

namespace LocalPolicyEditor
{
    public class Policy : IDisposable
    {
        [Flags]
        public enum AccessMask : uint
        {
            POLICY_VIEW_AUDIT_INFORMATION = 0x00000002,
            POLICY_SET_AUDIT_REQUIREMENTS = 0x00000100
        }

        private readonly AccessMask access;
        private bool disposed;

        public Policy(string systemName, AccessMask access)
        {
            if (!IsThisMachine(systemName))
                throw new Win32Exception(53);
            this.access = access;
        }

        /// <summary>The file that holds this machine's audit policy.</summary>
        public static string StoreFile
        {
            get
            {
                string file = Environment.GetEnvironmentVariable("LOCAL_POLICY_FILE");
                if (!string.IsNullOrEmpty(file))
                    return file;
                return Path.Combine(Path.GetDirectoryName(typeof(Policy).Assembly.Location), "LocalPolicy.txt");
            }
        }

        public AuditEventOption GetAuditEventTypeInformation(AuditEventType eventType)
        {
            Demand(AccessMask.POLICY_VIEW_AUDIT_INFORMATION);
            AuditEventOption option;
            return Load().TryGetValue(eventType, out option) ? option : AuditEventOption.None;
        }

        /// <summary>
        /// Replaces the audit option of one category and stores the policy.
        /// </summary>
        public void SetAuditEventTypeInformation(AuditEventType eventType, AuditEventOption option)
        {
            Demand(AccessMask.POLICY_SET_AUDIT_REQUIREMENTS);
            Dictionary<AuditEventType, AuditEventOption> policy = Load();
            policy[eventType] = option;
            List<string> lines = new List<string>();
            foreach (KeyValuePair<AuditEventType, AuditEventOption> p in policy)
                lines.Add(p.Key + "=" + p.Value);
            File.WriteAllLines(StoreFile, lines.ToArray());
        }

        /// <summary>
        /// Refreshes the machine policy: the stored policy is read again, so a store that cannot
        /// be read fails the refresh.
        /// </summary>
        public static void LocalMachineGPUpdate(bool force)
        {
            Load();
        }

        public void Dispose()
        {
            disposed = true;
        }

        private void Demand(AccessMask right)
        {
            if (disposed)
                throw new ObjectDisposedException("Policy");
            if ((access & right) != right)
                throw new UnauthorizedAccessException("The policy was not opened with " + right + ".");
        }

        private static Dictionary<AuditEventType, AuditEventOption> Load()
        {
            Dictionary<AuditEventType, AuditEventOption> policy = new Dictionary<AuditEventType, AuditEventOption>();
            string file = StoreFile;
            if (!File.Exists(file))
                return policy;
            foreach (string line in File.ReadAllLines(file))
            {
                if (line.Trim().Length == 0)
                    continue;
                string[] parts = line.Split('=');
                if (parts.Length != 2)
                    throw new FormatException("Bad audit policy line in " + file + ": " + line);
                AuditEventType type = (AuditEventType)Enum.Parse(typeof(AuditEventType), parts[0].Trim(), true);
                policy[type] = (AuditEventOption)Enum.Parse(typeof(AuditEventOption), parts[1].Trim(), true);
            }
            return policy;
        }

        private static bool IsThisMachine(string name)
        {
            return string.IsNullOrEmpty(name) || name == "." || string.Equals(name, Environment.MachineName, StringComparison.OrdinalIgnoreCase)
                || string.Equals(name, "localhost", StringComparison.OrdinalIgnoreCase);
        }
    }
}
