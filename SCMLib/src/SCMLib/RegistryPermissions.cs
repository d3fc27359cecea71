/*
 * Reads the security descriptor of a registry key on the machine named in the constructor and
 * returns it as SDDL text. Only the owner, the group and the explicit rules that apply to the key
 * itself are kept. GetSddlInKey maps the hive name through GetRegistryRoot and opens the key
 * read-only. It copies the matching access and audit rules into a fresh RegistrySecurity before
 * formatting it. Any failure is traced as a warning and gives an empty string.
 */
using System;
using System.Management;
using Microsoft.Win32;
using System.Security.AccessControl;
using System.Diagnostics;
using System.Security.Principal;

namespace SCMLib
{
    /// <summary>
    /// Get permissions for the registry
    /// </summary>
    public class RegistryPermissions
    {
        /// <summary>
        /// The machine handed to OpenRemoteBaseKey; only the constructor sets it.
        /// </summary>
        private String serverName = String.Empty;
        public RegistryPermissions(String server)
        {
            this.serverName = server;
        }

        /// <summary>
        /// Get the SDDL for the key given as paremeters
        /// </summary>
        public String GetSddlInKey(String sDefKey, String sSubKeyName)
        {
            String LastResult = String.Empty;

            try
            {

                // If the subkey does not exist, OpenSubKey gives null and the GetAccessControl
                // call below throws, so the method ends in the catch with an empty result.
                using (RegistryKey regKey = Microsoft.Win32.RegistryKey.OpenRemoteBaseKey(GetRegistryRoot(sDefKey), this.serverName))

                using (RegistryKey rKey = regKey.OpenSubKey(sSubKeyName, false))
                {

                RegistrySecurity rs = rKey.GetAccessControl(AccessControlSections.All);

                RegistrySecurity resultRS = new RegistrySecurity();

                // Asking for SecurityIdentifier makes the owner, the group and every rule come
                // back as SIDs rather than account names, so no name lookup takes place.
                Type sidType = typeof(SecurityIdentifier);

                // Add the owner and group
                resultRS.SetOwner(rs.GetOwner(sidType));

                resultRS.SetGroup(rs.GetGroup(sidType));

                // Add all the rules that are not inherited

                // Get the access rules

                AuthorizationRuleCollection dacls = rs.GetAccessRules(true, false, sidType);

                // Loop through each one and get rid of the inherited ones
                foreach (RegistryAccessRule accessRule in dacls)
                {
                    // A rule with any propagation flag set is dropped, even when it was set
                    // directly on the key.
                    if ((!accessRule.IsInherited) && (accessRule.PropagationFlags == PropagationFlags.None))
                        resultRS.AddAccessRule(accessRule);

                }

                dacls = rs.GetAuditRules(true, false, sidType);

                // Loop through each one and get rid of the inherited ones
                foreach (RegistryAuditRule auditRule in dacls)
                {
                    if ((!auditRule.IsInherited) && (auditRule.PropagationFlags == PropagationFlags.None))
                        resultRS.AddAuditRule(auditRule);
                }


                LastResult = resultRS.GetSecurityDescriptorSddlForm(AccessControlSections.All);
                }

            }
            catch (System.Exception e)
            {
                // A missing key, an unreachable machine and denied access all end here alike, so
                // callers see only the empty string.
                Trace.TraceWarning("Unable to obtain security on key key={0} subkey={1} error={2}", sDefKey, sSubKeyName, e.ToString());
            }

            return LastResult;
        }

        /// <summary>
        /// The match is exact and case-sensitive: "HKLM" or "hkey_users" hits no case and yields
        /// LocalMachine.
        /// </summary>
        private RegistryHive GetRegistryRoot(String keyRoot)
        {
            RegistryHive RootKey=RegistryHive.LocalMachine;

            switch (keyRoot)
            {
                case "HKEY_CLASSES_ROOT":
                    RootKey = RegistryHive.ClassesRoot;
                    break;

                case "HKEY_CURRENT_USER":
                    RootKey = RegistryHive.CurrentUser;
                    break;

                case "HKEY_LOCAL_MACHINE":
                    RootKey = RegistryHive.LocalMachine;
                    break;

                case "HKEY_USERS":
                    RootKey = RegistryHive.Users;
                    break;

                case "HKEY_CURRENT_CONFIG":
                    RootKey = RegistryHive.CurrentConfig;
                    break;
            }

            return RootKey;

        }

    }
}
