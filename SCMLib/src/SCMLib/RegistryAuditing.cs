/*
 * Keeps an Everyone success-audit rule (set value, create subkey, delete, change permissions,
 * inherited by subkeys) on remote registry keys. Two lists loaded at construction drive it:
 * ORIGINAL_REGISTRY keys are the entries whose rule is reported or removed, and REGISTRY_CHECKING
 * keys are exempted from that through IsValidRegistryRoot. Key strings have the form "HIVE\path";
 * each method splits at the first backslash and maps the prefix with ConvertToRegistryHiveType.
 * Overloads without a server name loop over the server list given to the constructor, the others
 * act on one server, and failures gather in a text buffer that CheckAndSetRegistryAudit appends to
 * a log file beside the assembly.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using Microsoft.Win32;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Security.Principal;
using System.IO;
using System.Reflection;

namespace SCMLib
{
    public class RegistryAuditing
    {
        /// <summary>
        /// Servers visited, in list order, by the overloads that take no server name; the
        /// constructor keeps the caller's list object, so later changes to it show up here.
        /// </summary>
        List<string> servers_list;
        /// <summary>
        /// Keys of ORIGINAL_REGISTRY; only the keys are read, each trimmed of outer backslashes, as
        /// the entries whose audit rule is reported or removed.
        /// </summary>
        Hashtable original_registry_reference = new Hashtable();
        /// <summary>
        /// Keys of REGISTRY_CHECKING; IsValidRegistryRoot rejects any entry equal to one of them.
        /// </summary>
        Hashtable original_registry_checking = new Hashtable();
        /// <summary>
        /// Log file in the assembly's folder; CheckAndSetRegistryAudit appends the gathered
        /// failures to it.
        /// </summary>
        string permissions_set_fail_log_path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                                                            "registry_audit_errors.log");
        /// <summary>
        /// Failure messages from SetRegPermission, CheckRegPermission and ChangeAuditEntry pile up
        /// here with no separator between them until CheckAndSetRegistryAudit writes and clears
        /// them.
        /// </summary>
        StringBuilder permissions_set_fail_list_data = new StringBuilder();

        public RegistryAuditing(List<string> server_list)
        {
            servers_list = server_list;
            // Both lists must be filled before any other method runs, since every reporting and
            // removing path reads them.
            LoadRegistryFiles();
        }

        /// <summary>
        /// For one server, puts the audit rule on each root that lacks it, then strips it from the
        /// reference entries, then writes out any failures.
        /// </summary>
        public void CheckAndSetRegistryAudit(string servername, List<string> registry_roots)
        {
            foreach (string root in registry_roots)
            {
                // A root such as "HKLM\SOFTWARE\App\" splits at the first backslash into "HKLM"
                // and "SOFTWARE\App"; a root without a backslash is skipped with a warning.
                int i = root.IndexOf("\\");
                if (i == -1)
                {
                    string msg = "Invalid Registry key format: " + root + ". Skipping this key";
                    Trace.TraceWarning(msg);
                    continue;
                }
                else
                {
                    string providerArea = root.Substring(0, i);
                    string regKey = root.Substring(i + 1).Trim("\\".ToCharArray());
                    // True means the rule is already on the key for this server, so only roots
                    // lacking it are written.
                    bool bRet = CheckAuditServerRegistryKeys(root, servername);
                    if (!bRet)
                    {
                        SetRegPermission(ConvertToRegistryHiveType(providerArea), regKey, true, servername);
                    }
                }
            }
            Trace.TraceInformation("Unomitting registries");
            // Runs after the roots are set, so an entry that is both a root and a reference entry
            // passing IsValidRegistryRoot ends up without the rule.
            OmitAudit(false, servername);
            Trace.TraceInformation("Unomiting registries completed");
            // Failures from both passes are appended under a time stamp, and the buffer is emptied
            // so the next call starts with no old messages.
            if (!string.IsNullOrEmpty(permissions_set_fail_list_data.ToString()))
            {
                using (StreamWriter sw = new StreamWriter(permissions_set_fail_log_path, true))
                {
                    sw.WriteLine("Date of action: " + DateTime.Now.ToString());
                    sw.WriteLine(permissions_set_fail_list_data.ToString());
                }
                permissions_set_fail_list_data.Length = 0;
            }
        }

        /// <summary>
        /// An empty list is only traced, not treated as an error; note that with an empty
        /// REGISTRY_CHECKING list IsValidRegistryRoot accepts nothing, so no entry is reported or
        /// stripped.
        /// </summary>
        void LoadRegistryFiles()
        {
            original_registry_reference = SCMGeneral.LoadProperties("ORIGINAL_REGISTRY");
            Trace.TraceInformation("Registry parameteres loaded from file ORIGINAL_REGISTRY");
            if (original_registry_reference.Count == 0)
            {
                Trace.TraceInformation("Loaded Empty registry file");
            }

            original_registry_checking = SCMGeneral.LoadProperties("REGISTRY_CHECKING");
            Trace.TraceInformation("Registry parameteres loaded from file REGISTRY_CHECKING");
            if (original_registry_checking.Count == 0)
            {
                Trace.TraceInformation("Loaded Empty registry file");
            }
        }

        /// <summary>
        /// Tells whether a snapshot is worth taking: true when some listed server lacks the rule on
        /// path, or when OmitAudit(true) still finds reference entries to report; false only when
        /// both checks come up empty.
        /// </summary>
        public bool ProcessRegistryAudit(string path)
        {
            bool bPath = CheckAuditServerRegistryKeys(path);
            if (!bPath)
            {
                Trace.TraceInformation("Registry audit check returned no changes for " + path);
            }
            // OmitAudit with true only builds its list and changes no key.
            bool bChanges = !(OmitAudit(true).Count == 0);
            if (!bChanges && !bPath)
            {
                // no reason to take snapshot
                return false;
            }
            return true;
        }

        /// <summary>
        /// Brings the rule on one key to the state ask names, on every listed server: with ask true
        /// a server lacking the rule gets it, with ask false a server having it loses it, and a
        /// server already in that state is left alone.
        /// </summary>
        public void ChangeAuditServerRegistryKeys(string strRegKey, bool ask)
        {
            int i = strRegKey.IndexOf("\\");
            if (i == -1)
            {
                string msg = "Invalid Registry key format: " + strRegKey + ". Skipping this key";
                Trace.TraceWarning(msg);
                return;
            }
            string providerArea = strRegKey.Substring(0, i);
            string key = strRegKey.Substring(i + 1).Trim("\\".ToCharArray());
            for (int j = 0; j < servers_list.Count; j++)
            {
                // An exception for one server is dropped so the loop goes on to the next server.
                try
                {
                    bool bRet = CheckRegPermission(ConvertToRegistryHiveType(providerArea), key, servers_list[j]);
                    if (((!bRet) && (ask)) || ((bRet) && (!ask)))
                    {
                        SetRegPermission(ConvertToRegistryHiveType(providerArea), key, ask, servers_list[j]);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Across all listed servers: returns true as soon as one server lacks the rule on the key
        /// or the key cannot be read there, since CheckRegPermission then gives false; returns
        /// false when every server has the rule or the key has no backslash. This is the opposite
        /// sense of the one-server overload.
        /// </summary>
        public bool CheckAuditServerRegistryKeys(string strRegKey)
        {
            bool isAudit = false;
            int i = strRegKey.IndexOf("\\");
            if (i == -1)
            {
                string msg = "Invalid Registry key format: " + strRegKey + ". Skipping this key";
                Trace.TraceWarning(msg);
                return isAudit;
            }
            string providerArea = strRegKey.Substring(0, i);
            string key = strRegKey.Substring(i + 1).Trim("\\".ToCharArray());
            for (int j = 0; j < servers_list.Count; j++)
            {
                bool bRet = CheckRegPermission(ConvertToRegistryHiveType(providerArea), key, servers_list[j]);
                if (!bRet)
                {
                    return true;
                }
            }
            return isAudit;
        }

        /// <summary>
        /// For one server: true when the rule is on the key; false when it is not, when the key
        /// cannot be read, or when the key has no backslash.
        /// </summary>
        public bool CheckAuditServerRegistryKeys(string strRegKey, string server_name)
        {
            bool isAudit = false;
            int i = strRegKey.IndexOf("\\");
            if (i == -1)
            {
                string msg = "Invalid Registry key format: " + strRegKey + " for server " + server_name + ". Skipping this key";
                Trace.TraceWarning(msg);
                return isAudit;
            }
            string providerArea = strRegKey.Substring(0, i);
            string key = strRegKey.Substring(i + 1).Trim("\\".ToCharArray());
            // Doubled backslashes are collapsed, so "HKLM\SOFTWARE\\App" checks SOFTWARE\App.
            bool bRet = CheckRegPermission(ConvertToRegistryHiveType(providerArea), key.Replace("\\\\", "\\"), server_name);
            if (bRet)
            {
                return true;
            }
            return isAudit;
        }

        /// <summary>
        /// Opens the key writable on the remote machine and adds (enable) or removes the audit rule
        /// for Everyone, the WorldSid identity.
        /// </summary>
        public void SetRegPermission(RegistryHive hDefKey, string sSubKeyName, bool enable, string server)
        {
            try
            {
                // Open the key for write access.
                using (RegistryKey baseKey = RegistryKey.OpenRemoteBaseKey(hDefKey, server))
                using (RegistryKey regKey = baseKey.OpenSubKey(sSubKeyName, true))
                {
                RegistrySecurity AccessControl = regKey.GetAccessControl(AccessControlSections.Audit);
                IdentityReference AccountIdentity = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                // The rule audits successful set-value, create-subkey, delete and
                // change-permissions access and is inherited by subkeys only, exactly the fields
                // CheckRegPermission compares.
                if (enable)
                {
                    RegistryAuditRule auditRule = new RegistryAuditRule(
                                            AccountIdentity,
                                            RegistryRights.SetValue | RegistryRights.CreateSubKey | RegistryRights.Delete | RegistryRights.ChangePermissions,
                                            InheritanceFlags.ContainerInherit,
                                            PropagationFlags.None,
                                            AuditFlags.Success);
                    AccessControl.SetAuditRule(auditRule);
                }
                else
                {
                    // protect the audit rules from inheritance
                    AccessControl.SetAuditRuleProtection(true, false);
                    // Disabling first blocks inheritance and drops inherited rules, so a rule
                    // coming from a parent key cannot keep auditing this key; then Everyone's own
                    // audit rules are removed.
                    RegistryAuditRule auditRule = new RegistryAuditRule(
                                            AccountIdentity,
                                            RegistryRights.SetValue | RegistryRights.CreateSubKey | RegistryRights.Delete | RegistryRights.ChangePermissions,
                                            InheritanceFlags.ContainerInherit,
                                            PropagationFlags.None,
                                            AuditFlags.Success);
                    AccessControl.RemoveAuditRuleAll(auditRule);
                }
                // Set the new access settings.
                regKey.SetAccessControl(AccessControl);
                }
            }
            catch (Exception e)
            {
                // Any failure, including a missing subkey (OpenSubKey gives null) or a refused
                // remote connection, lands here; it is traced and added to the failure buffer
                // rather than thrown.
                string hive_type = determine_reg_hve_subkey_prefix(hDefKey);
                string permission_error = "Registry audit settings failed.";
                permission_error += "Server: " + server;
                permission_error += ". HKEY: " + hive_type;
                permission_error += "\\" + sSubKeyName;
                permission_error += ". Details:" + e.Message;
                Trace.TraceWarning("registryKey" + hDefKey + "\\" + sSubKeyName + "."
                                      + e.ToString());
                permissions_set_fail_list_data.Append(permission_error);

            }
        }

        /// <summary>
        /// True only when the key carries an audit rule matching every field the enable branch of
        /// SetRegPermission writes: Everyone, ContainerInherit, no propagation flags, success only,
        /// and exactly those four rights; a rule with extra rights does not count. A missing key
        /// gives false, and a failed connection or unreadable audit list also gives false after
        /// adding to the failure buffer.
        /// </summary>
        public bool CheckRegPermission(RegistryHive hDefKey, string sSubKeyName, string server)
        {
            bool result = false;

            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenRemoteBaseKey(hDefKey, server))
                using (RegistryKey myKey = baseKey.OpenSubKey(sSubKeyName))
                {
                if (myKey == null)
                    return false;
                RegistrySecurity AccessControl = myKey.GetAccessControl(AccessControlSections.Audit);
                IdentityReference AccountIdentity = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                AuthorizationRuleCollection acl;
                string server_key;
                try
                {
                    // Both explicit and inherited rules are read, as SIDs, so an inherited
                    // matching rule also counts and identities compare with the WorldSid.
                    acl = AccessControl.GetAuditRules(true, true, typeof(SecurityIdentifier));
                    foreach (RegistryAuditRule currentRule in acl)
                    {
                        if ((currentRule.InheritanceFlags == InheritanceFlags.ContainerInherit)
                            && (currentRule.PropagationFlags == PropagationFlags.None)
                            && (currentRule.IdentityReference == AccountIdentity)
                            && (currentRule.AuditFlags == AuditFlags.Success)
                            && (currentRule.RegistryRights == (RegistryRights.SetValue | RegistryRights.CreateSubKey | RegistryRights.Delete | RegistryRights.ChangePermissions)))
                        {
                            Trace.TraceWarning("Registry key " + hDefKey.ToString() + "\\" + sSubKeyName + " has audit permissions set");

                            return true;
                        }
                    }
                }
                catch (Exception e)
                {
                    server_key = determine_reg_hve_subkey_prefix(hDefKey) + sSubKeyName;
                    Trace.TraceWarning("Access to " + hDefKey.ToString() + "\\" + sSubKeyName
                                          + "." + e.ToString());

                    permissions_set_fail_list_data.Append(
                        string.Format("Failed to check registry audit permissions for server '{0}', key '{1}'. Details: {2}",
                                      server, server_key, e.Message));
                }
                }
            }
            catch (Exception e)
            {
                string server_key = determine_reg_hve_subkey_prefix(hDefKey) + sSubKeyName;
                Trace.TraceWarning("Registry key " + hDefKey.ToString() + "\\" + sSubKeyName + "."
                                      + e.ToString());
                permissions_set_fail_list_data.Append(
                    string.Format(
                        "Failed to check registry audit permissions for server '{0}', key '{1}'. Details: {2}",
                        server, server_key, e.Message));
            }
            return result;
        }

        /// <summary>
        /// Only LocalMachine has a prefix for the failure text; every other hive gets none.
        /// </summary>
        string determine_reg_hve_subkey_prefix(RegistryHive subkey)
        {
            switch (subkey)
            {
                case RegistryHive.LocalMachine:
                    return "HKLM";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Reference entries, with outer backslashes trimmed and doubled ones collapsed, that pass
        /// IsValidRegistryRoot and still carry the rule on the given server.
        /// </summary>
        public List<string> GetUnOmitedAuditPaths(string server_name)
        {
            List<string> dirs_for_lost_registries = new List<string>();
            foreach (DictionaryEntry de in original_registry_reference)
            {
                string key = de.Key.ToString().Trim("\\".ToCharArray()).Replace("\\\\", "\\");
                bool bret = CheckAuditServerRegistryKeys(key, server_name);
                if (IsValidRegistryRoot(key))
                {
                    if (bret)
                        dirs_for_lost_registries.Add(key);
                }
            }
            return dirs_for_lost_registries;
        }

        /// <summary>
        /// Upper-casing lets a lower-case prefix such as "hklm" match ConvertToRegistryHiveType;
        /// the rule is then removed on every listed server.
        /// </summary>
        private void ChangeAuditEntry(string key)
        {
            if (IsValidRegistryRoot(key))
            {
                ChangeAuditServerRegistryKeys(key.ToUpper().Trim(), false);
            }
        }

        /// <summary>
        /// Removes the rule from one key on one server when IsValidRegistryRoot allows it,
        /// recording a failure in the buffer.
        /// </summary>
        private void ChangeAuditEntry(string key, string servername)
        {
            if (IsValidRegistryRoot(key))
            {
                Trace.TraceInformation("Checking audit server registry keys for " + key);
                int i = key.IndexOf("\\");
                if (i == -1)
                {
                    string msg = "Invalid Registry key format: " + key + ". Skipping this key";
                    Trace.TraceWarning(msg);
                    return;
                }

                string providerArea = key.Substring(0, i);
                string regkey = key.Substring(i + 1).Trim("\\".ToCharArray()).Replace("\\\\", "\\");

                try
                {
                    SetRegPermission(ConvertToRegistryHiveType(providerArea), regkey, false, servername);
                }
                catch (Exception e)
                {
                    permissions_set_fail_list_data.Append(
                        string.Format("Failed to remove unomitted registry audit rule for '{0}' at server '{1}'. Details: {2}",
                                      key, servername, e.Message));
                }
                Trace.TraceInformation("Completed checking audit server registry keys for " + key);
            }
        }

        /// <summary>
        /// True when item is not blank, REGISTRY_CHECKING has at least one key, and no key there
        /// (outer backslashes trimmed) equals item exactly and case-sensitively. With checking keys
        /// {"HKLM\A"}, "HKLM\B" gives true and "HKLM\A" gives false.
        /// </summary>
        private bool IsValidRegistryRoot(string item)
        {
            bool bValid = false;
            foreach (DictionaryEntry de in original_registry_checking)
            {
                string s = de.Key.ToString().Trim("\\".ToCharArray());
                if (item == s)
                    return false;
                if ((item != s) && (!string.IsNullOrEmpty(item.Trim())))
                    bValid = true;
            }
            return bValid;
        }

        /// <summary>
        /// With onlyReport, lists the valid reference entries for which the all-servers check finds
        /// no server lacking the rule, that is, every server still audits them, or the entry has no
        /// backslash; otherwise removes the rule from each valid entry on every listed server.
        /// </summary>
        public List<string> OmitAudit(bool onlyReport)
        {
            List<string> ret = new List<string>();

            foreach (DictionaryEntry de in original_registry_reference)
            {
                string key = de.Key.ToString().Trim("\\".ToCharArray());

                if (onlyReport)
                {
                    bool bret = !CheckAuditServerRegistryKeys(key);
                    if (IsValidRegistryRoot(key))
                    {
                        if (bret)
                            ret.Add(key);
                    }
                }
                else
                    ChangeAuditEntry(key);
            }
            return ret;
        }

        /// <summary>
        /// For one server: with onlyReport, lists the valid reference entries that lack the rule
        /// there; otherwise removes it from the entries that carry it, ChangeAuditEntry applying
        /// the validity check.
        /// </summary>
        public List<string> OmitAudit(bool onlyReport, string servername)
        {
            List<string> ret = new List<string>();
            foreach (DictionaryEntry de in original_registry_reference)
            {
                string key = de.Key.ToString().Trim("\\".ToCharArray());
                bool bret = CheckAuditServerRegistryKeys(key, servername);

                if (onlyReport)
                {
                    if (IsValidRegistryRoot(key) && !bret)
                        ret.Add(key);
                }
                else
                {
                    if (bret)
                    {
                        ChangeAuditEntry(key, servername);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Maps HKCR, HKCU, HKLM, HKU and HKCC case-sensitively; any other prefix falls back to
        /// LocalMachine.
        /// </summary>
        RegistryHive ConvertToRegistryHiveType(string providerArea)
        {
            RegistryHive rh = RegistryHive.LocalMachine;

            switch (providerArea)
            {
                case ("HKCR"):
                    rh = RegistryHive.ClassesRoot;
                    break;
                case ("HKCU"):
                    rh = RegistryHive.CurrentUser;
                    break;
                case ("HKLM"):
                    rh = RegistryHive.LocalMachine;
                    break;
                case ("HKU"):
                    rh = RegistryHive.Users;
                    break;
                case ("HKCC"):
                    rh = RegistryHive.CurrentConfig;
                    break;
            }
            return rh;

        }

    }
}
