/*
 * Checks, adds and removes one specific Everyone success audit rule on registry keys of a remote
 * server, and records failures in a log file next to the executing assembly. The static
 * constructor loads the configured key list once, and CheckAndSetRegistryAudit then runs the whole
 * pass for one server. Each key string is split at its first backslash into a hive name and a
 * subkey path. The hive name is mapped to a RegistryHive, and the key is opened over the remote
 * registry. Failure text from every step collects in one static StringBuilder, which the pass
 * resets at its start and writes out at its end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using SCMLib;
using System.Diagnostics;
using System.Security.Principal;
using System.Security.Permissions;
using System.Security.AccessControl;
using Microsoft.Win32;
using System.Text;


namespace AuditConfigurator
{
    /// <summary>
    /// This class aims to provide the mechanism for Registry Auditing. Individual
    /// registry paths are configured in a properties file.
    /// 
    /// This class has a static constructor which loads all the configured paths.
    /// 
    /// CheckAndSetRegistryAudit(server_name, registry_roots) checks the given registry keys, sets
    /// auditing for the omitted keys and removes auditing for unomitted keys
    /// </summary>

    public static class RegistryAuditing
    {
        /// <summary>
        /// Holds the configured keys from the properties file. Only the entry keys are read,
        /// trimmed, and each is expected in the form hive\path.
        /// </summary>
        private static System.Collections.Hashtable m_userDefinedRegKeysToAudit;
        /// <summary>
        /// Collects failure text from every helper during one pass. CheckAndSetRegistryAudit
        /// replaces it at the start and appends its contents to the log file at the end.
        /// </summary>
        private static System.Text.StringBuilder exceptionExplanation;
        /// <summary>
        /// Runs once before the class is first used, so the properties file is read only one time
        /// per process and later edits to it are not seen.
        /// </summary>
        static RegistryAuditing()
        {
            m_userDefinedRegKeysToAudit = new System.Collections.Hashtable();
            exceptionExplanation = new System.Text.StringBuilder();
            InitializeOmittedRegistryPaths();
        }

        /// <summary>
        /// Replaces the empty table from the constructor with the table LoadProperties returns. An
        /// empty result is only traced, and the later removal pass then has nothing to visit.
        /// </summary>
        private static void InitializeOmittedRegistryPaths()
        {
            // Store the set of registry keys to audit
            m_userDefinedRegKeysToAudit = SCMGeneral.LoadProperties(
                SCMGeneral.REGKEYAUDIT);
            System.Diagnostics.Trace.TraceInformation("Load the registry keys to audit AuditConfigurator.RegistryAuditing.cs");
            if (m_userDefinedRegKeysToAudit.Count == 0)
            {
                System.Diagnostics.Trace.TraceInformation("NO REG PATH CONFIGURED in regkeyaudit.properties file..so simply returning");
            }
        }
        /// <summary>
        /// Runs one full pass for a server. It returns at once if HKLM on that server can't be
        /// opened. Otherwise it adds the audit rule to each requested root that lacks it, then
        /// strips the rule from every configured key that carries it, and finally appends any
        /// collected failures to the log file.
        /// </summary>
        public static void CheckAndSetRegistryAudit(string servername, List<string> registry_roots)
        {
            if (!ISServerAccessible(servername))
            {
                return;
            }
            // Starts a fresh failure buffer so the log gets only this pass's errors.
            exceptionExplanation = new StringBuilder();
            // The log file sits in the folder of the executing assembly and is appended to, never
            // truncated.
            string strExceptionFile = System.IO.Path.Combine(Directory.GetParent(Assembly.GetExecutingAssembly().Location).FullName, "ExceptionLogForPermissions.txt");


            // For each of these keys, check if the omitted registry permissions are set		
            foreach (string key in registry_roots)
            {
                string regKey = key;
                // The format of the key is 
                // <RegistryHive>\\<Reg_key_path>

                int indexOfFirstSlash = regKey.IndexOf("\\");
                // A key with no backslash can't be split into a hive part and a path part.
                if (indexOfFirstSlash == -1)
                {
                    System.Diagnostics.Trace.TraceWarning(String.Format(servername + "Registry Auditing: Check and Set: This reg key {0} is incorrectly configured in regkey.properties file.", regKey));
                    continue; // skip this key
                }
                // Example: the key HKEY_USERS\S\Software\ gives the root HKEY_USERS and the path
                // S\Software, because Trim drops the trailing backslash.
                string strRegistryRoot = regKey.Substring(0, indexOfFirstSlash);
                string strRegKeyPathToBeAudited = regKey.Substring(indexOfFirstSlash + 1).Trim('\\');
                // The rule is added only when the check finds no matching rule. A check that
                // failed with an exception also returns false, so the set is attempted and logs
                // its own failure if it fails too.
                if (!CheckAuditServerRegistryKeys(regKey, servername))
                {
                    SetAuditRegistryPermissions(GetRegistryHiveFromString(strRegistryRoot), strRegKeyPathToBeAudited, true, servername);
                }
            }

            System.Diagnostics.Trace.TraceInformation(servername + "Now Checking and Setting All Unomitted Keys");

            // Runs after the set loop, so a key that is both requested here and listed in the
            // properties file first gains the rule and then loses it.
            List<string> unOmittedRegKeys = GetUnOmitedAuditPaths(servername);
            foreach (string registryPath in unOmittedRegKeys)
            {
                // Each removal disables inheritance on that key and deletes every Everyone audit
                // rule, not just the one rule this class adds.
                RemoveAuditRegistryPermissions(registryPath, servername);
            }
            System.Diagnostics.Trace.TraceInformation(servername + "Done Checking and Setting All Unomitted Keys");
            // The file is written only when some step recorded a failure. Each block starts with a
            // dashed line and the local time.
            if (!String.IsNullOrEmpty(exceptionExplanation.ToString()))
            {
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(strExceptionFile, true))
                {
                    sw.WriteLine("---" + System.DateTime.Now.ToString());
                    sw.WriteLine(exceptionExplanation.ToString());
                }
            }
        }

        /// <summary>
        /// Returns true only when the key already holds the exact Everyone rule, whether explicit
        /// or inherited. A key without a backslash, a missing key or any error gives false.
        /// </summary>
        public static bool CheckAuditServerRegistryKeys(string strRegKey, string server_name)
        {
            int indexOfFirstSlash = strRegKey.IndexOf("\\");
            if (indexOfFirstSlash == -1)
            {
                System.Diagnostics.Trace.TraceWarning(String.Format("Registry Auditing: CheckAuditServerRegKeys: This reg key {0} for the server {1} is incorrectly configured in the Requester properties file.", strRegKey, server_name));
                return false;
            }
            string strRegistryRoot = strRegKey.Substring(0, indexOfFirstSlash);
            string strRegKeyPathToBeAudited = strRegKey.Substring(indexOfFirstSlash + 1).Trim('\\');
            // Removes any HKEY_LOCAL_MACHINE\ prefix left in the path; for example,
            // HKEY_LOCAL_MACHINE\SOFTWARE\X becomes SOFTWARE\X. The set and remove paths pass the
            // path on unchanged.
            return CheckAuditRegistryPermissions(GetRegistryHiveFromString(strRegistryRoot),
                strRegKeyPathToBeAudited.Replace("HKEY_LOCAL_MACHINE\\", string.Empty),
                server_name);
        }

        /// <summary>
        /// Opens the key for writing on the remote server, adds the audit rule when allow is true
        /// or removes it when false, then writes the security back. Any exception is traced and
        /// appended to the failure buffer instead of propagating. This includes the one raised when
        /// OpenSubKey returns null for a missing key.
        /// </summary>
        private static void SetAuditRegistryPermissions(RegistryHive registry_root, string registryKeyPath, bool allow, string server_name)
        {
            try
            {
                using (RegistryKey hklm = RegistryKey.OpenRemoteBaseKey(registry_root, server_name))
                using (RegistryKey key = hklm.OpenSubKey(registryKeyPath, true))
                {
                RegistrySecurity acl = key.GetAccessControl(AccessControlSections.Audit);
                // Everyone, the World SID, is the only identity this class audits.
                SecurityIdentifier everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);

                if (allow)
                {
                    // Audits successful value writes, subkey creation, deletion and permission
                    // changes on this key and, through ContainerInherit, on its subkeys. The check
                    // method compares against exactly these values, so the two places must change
                    // together.
                    RegistryAuditRule newRule = new RegistryAuditRule(everyone,
                            RegistryRights.SetValue | RegistryRights.CreateSubKey |
                        RegistryRights.Delete | RegistryRights.ChangePermissions,
                        InheritanceFlags.ContainerInherit,
                            PropagationFlags.None,
                            AuditFlags.Success);
                    // SetAuditRule replaces any existing Everyone audit rules on the key with this
                    // one.
                    acl.SetAuditRule(newRule);
                }
                else // Remove Auditing: This is only called for the configured paths which already carry the omitted auditing.
                // So to remove the omitted Audit feature out of the targetted registry path, the inheritance from the parent needs to be disabled before removing the rules, which would eventually
                //provide the desired effect of removing the omitted auditing.
                {
                    // disable inheritance and Do not preserve the inherited rules							
                    acl.SetAuditRuleProtection(true, false);
                    // Here the rule only supplies the identity: RemoveAuditRuleAll drops every
                    // audit rule for Everyone, whatever its rights or flags.
                    RegistryAuditRule newRule = new RegistryAuditRule(everyone,
                        RegistryRights.SetValue | RegistryRights.CreateSubKey |
                        RegistryRights.Delete | RegistryRights.ChangePermissions,
                        InheritanceFlags.ContainerInherit,
                        PropagationFlags.None,
                        AuditFlags.Success);
                    acl.RemoveAuditRuleAll(newRule);
                }
                // Nothing is written to the remote key until this call. An exception here also
                // ends up in the catch below.
                key.SetAccessControl(acl);
                }
            }
            catch (Exception ex)
            {
                // The buffer line uses GetString, so hives other than LocalMachine and Users show
                // an empty root name.
                string strIndividualExceptionLog = "Auditing has not been set on the registry path \\\\" + server_name + "\\" + GetString(registry_root) + "\\" + registryKeyPath + "\nError Message: "
                                                   + ex.Message;
                System.Diagnostics.Trace.TraceWarning(@server_name + "Auditing could not be set on the registry path \\\\" + registry_root + "\\" + registryKeyPath + " \n Error Occurred is " + ex.ToString());
                exceptionExplanation.Append(strIndividualExceptionLog);
            }
        }
        /// <summary>
        /// Scans explicit and inherited audit rules and returns true at the first one that matches
        /// the set rule on every field. Flag fields are compared with ==, so a rule with extra
        /// rights or other inheritance flags does not count.
        /// </summary>
        private static bool CheckAuditRegistryPermissions(RegistryHive registry_root, string registryKeyPath, string server_name)
        {
            bool checkOmittedAuditing = false;
            try
            {
                using (RegistryKey hklm = RegistryKey.OpenRemoteBaseKey(registry_root, server_name))
                using (RegistryKey key = hklm.OpenSubKey(registryKeyPath))
                {
                // OpenSubKey returns null for a key that does not exist. In that case the method
                // returns false without logging anything.
                if (key != null)
                {
                    RegistrySecurity acl = key.GetAccessControl(AccessControlSections.Audit);
                    SecurityIdentifier everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);

                    try
                    {
                        // With both flags true, explicit and inherited rules are returned, so a
                        // key covered by a parent's ContainerInherit rule counts as already
                        // audited.
                        AuthorizationRuleCollection auditRules = acl.GetAuditRules(true, true, typeof(SecurityIdentifier));
                        foreach (RegistryAuditRule auditRule in auditRules)
                        {
                            if ((auditRule.InheritanceFlags == InheritanceFlags.ContainerInherit) && (auditRule.PropagationFlags == PropagationFlags.None) &&
                                (auditRule.IdentityReference == everyone) && (auditRule.AuditFlags == AuditFlags.Success)
                                && (auditRule.RegistryRights == (RegistryRights.SetValue | RegistryRights.CreateSubKey |
                                RegistryRights.Delete | RegistryRights.ChangePermissions)))
                            {
                                System.Diagnostics.Trace.TraceWarning(server_name + "Omitted Key Auditing has been set on the registry path {0}\\{1}.", registry_root, registryKeyPath);
                                checkOmittedAuditing = true;
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.TraceWarning(server_name + "Omitted Key Auditing has not been set on the registry path {0}\\{1} \n Error Occurred is {2}", registry_root, registryKeyPath, ex.ToString());
                        exceptionExplanation.Append(string.Format("Omitted Key Auditing has not been set on the registry path \\\\{0}\\{1} \nError Message is {2}", server_name, GetString(registry_root) + registryKeyPath, ex.Message));

                    }
                }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceWarning(server_name + "Omitted Key Auditing has been set on the registry path {0}\\{1} \n Error Occurred is {2}", registry_root, registryKeyPath, ex.ToString());
                exceptionExplanation.Append(string.Format("Omitted Key Auditing has not been set on the registry path \\\\{0}\\{1} \nError Message is {2}", server_name, GetString(registry_root) + registryKeyPath, ex.Message));

            }
            return checkOmittedAuditing;
        }

        /// <summary>
        /// Gives the hive name used only in failure text. Any hive other than LocalMachine or Users
        /// maps to an empty string.
        /// </summary>
        private static string GetString(RegistryHive registryHive)
        {
            if (registryHive.Equals(RegistryHive.LocalMachine))
            {
                return SRSBackLib.Registry.HKEY_LOCAL_MACHINE;
            }
            if (registryHive.Equals(RegistryHive.Users))
            {
                return SRSBackLib.Registry.HKEY_USERS;
            }
            else
            {
                return String.Empty;
            }
        }


        /// <summary>
        /// This will return a list of all the configured paths which are already set
        /// for Auditing, so that the Audit of these paths can be removed.
        /// </summary>
        /// <returns></returns>
        public static List<string> GetUnOmitedAuditPaths(string server_name)
        {
            // Returns an empty list when the server can't be reached. The check costs a second
            // remote connection after the one CheckAndSetRegistryAudit already made.
            List<string> registryPaths = new List<string>();
            if (ISServerAccessible(server_name))
            {
                foreach (DictionaryEntry entry in m_userDefinedRegKeysToAudit)
                {
                    // Only the keys of the property entries are used; the values are ignored.
                    string registryKey = entry.Key.ToString().Trim();
                    if (CheckAuditServerRegistryKeys(registryKey, server_name))
                    {
                        registryPaths.Add(registryKey);
                    }
                }
            }
            return registryPaths;
        }

        /// <summary>
        /// Splits the key the same way the check does, then removes the audit rule by calling the
        /// set routine with allow set to false.
        /// </summary>
        private static void RemoveAuditRegistryPermissions(string strRegKey, string server_name)
        {
            int indexOfFirstSlash = strRegKey.IndexOf("\\");
            if (indexOfFirstSlash == -1)
            {
                System.Diagnostics.Trace.TraceWarning(server_name + String.Format("Registry Auditing: Check and Set: This reg key {0} for is incorrectly configured in regkey.properties file.", strRegKey));
                return; // simply return
            }
            string strRegistryRoot = strRegKey.Substring(0, indexOfFirstSlash);
            string strRegKeyPathToBeAudited = strRegKey.Substring(indexOfFirstSlash + 1).Trim('\\');
            try
            {
                SetAuditRegistryPermissions(GetRegistryHiveFromString(strRegistryRoot), strRegKeyPathToBeAudited, false, server_name);
            }
            catch (Exception ex)
            {
                exceptionExplanation.Append(string.Format("Failed to Set Unomitted Registry Permissions on {0} for {1}.\nError Message is {2}.", strRegKey, server_name, ex.Message));
            }
        }
        /// <summary>
        /// Matches the name exactly and case-sensitively against the hive names in
        /// SRSBackLib.Registry. An unmatched name, such as a misspelt root, falls back to
        /// LocalMachine rather than failing.
        /// </summary>
        private static Microsoft.Win32.RegistryHive GetRegistryHiveFromString(string registryRoot)
        {
            Microsoft.Win32.RegistryHive returnValue = Microsoft.Win32.RegistryHive.LocalMachine;

            switch (registryRoot)
            {
                case (SRSBackLib.Registry.HKEY_CLASSES_ROOT):
                    returnValue = Microsoft.Win32.RegistryHive.ClassesRoot;
                    break;

                case (SRSBackLib.Registry.HKEY_CURRENT_USER):
                    returnValue = Microsoft.Win32.RegistryHive.CurrentUser;
                    break;

                case (SRSBackLib.Registry.HKEY_LOCAL_MACHINE):
                    returnValue = Microsoft.Win32.RegistryHive.LocalMachine;
                    break;

                case (SRSBackLib.Registry.HKEY_USERS):
                    returnValue = Microsoft.Win32.RegistryHive.Users;
                    break;

                case (SRSBackLib.Registry.HKEY_CURRENT_CONFIG):
                    returnValue = Microsoft.Win32.RegistryHive.CurrentConfig;
                    break;
            }
            return returnValue;
        }


        /// <summary>
        /// check if the remote server is accessible
        /// </summary>
        /// <param name="server"></param>
        /// <returns>bool</returns>
        public static bool ISServerAccessible(string server)
        {
            // Opens and immediately disposes the remote HKLM base key, only to see whether the
            // remote registry answers. Any exception counts as not accessible.
            bool result = false;
            try
            {
                //this is just to test if remote server is accessible or not
                RegistryKey regKey = RegistryKey.OpenRemoteBaseKey(
                   RegistryHive.LocalMachine, server);
                if (regKey != null)
                {
                    regKey.Dispose();
                    result = true;
                }
            }
            catch (Exception)
            {
                System.Diagnostics.Trace.TraceWarning(String.Format("{0} not accessible", server));
            }
            return result;
        }


    }
}
