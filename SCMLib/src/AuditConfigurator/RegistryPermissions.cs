/*
 * Builds an SDDL string from a registry key's owner, group and explicit, non-propagating rules.
 * The key is opened through RegistryX64 with the 64-bit view flag, so the 64-bit view is used even
 * from a 32-bit process. The server given to the constructor is passed on to RegistryX64, where an
 * empty name means the local machine.
 */
using System;
using Microsoft.Win32;
using System.Security.AccessControl;
using System.Security.Principal;
using SCMLib;

namespace AuditConfigurator
{
    public class RegistryPermissions
    {
        string _server = string.Empty;
        public RegistryPermissions(string server)
        {
            _server = server;
        }
        /// <summary>
        /// Returns an empty string when the key can't be opened or any step throws; the error is
        /// only traced.
        /// </summary>
        public string GetSddlInKey(string sDefKey, string sSubKeyName)
        {
            string strResult = string.Empty;
            RegistryKey key = null;
            try
            {
                RegistryHive hive = GetRegistryHiveFromString(sDefKey);
                RegistryX64 regX64 = new RegistryX64(hive, _server, sSubKeyName, RegistryX64.ACCESS_REGISTRY.KEY_QUERY_VALUE |
                                                                             RegistryX64.ACCESS_REGISTRY.KEY_ENUMERATE_SUB_KEYS |
                                                                             RegistryX64.ACCESS_REGISTRY.READ_CONTROL |
                                                                             (RegistryX64.ACCESS_REGISTRY)0x01000000 |
                                                                             RegistryX64.ACCESS_REGISTRY.KEY_WOW64_64KEY);
                key = regX64.OpenedKey;
                if (key == null)
                {
                    // Turns an open failure into an exception so it follows the same
                    // trace-and-empty-result path.
                    throw new Exception(regX64.ErrorMessage);
                }
                RegistrySecurity keySec = key.GetAccessControl(
                    AccessControlSections.Access | AccessControlSections.Audit | AccessControlSections.Owner | AccessControlSections.Group);
                // A fresh descriptor is filled instead of serializing keySec directly, so
                // inherited rules and rules with propagation flags are left out of the result.
                RegistrySecurity sec = new RegistrySecurity();
                sec.SetOwner(keySec.GetOwner(typeof(SecurityIdentifier)));
                sec.SetGroup(keySec.GetGroup(typeof(SecurityIdentifier)));
                // Passing includeInherited as false already drops inherited rules. The
                // PropagationFlags.None test also drops NoPropagateInherit and InheritOnly rules.
                foreach (RegistryAccessRule rar in keySec.GetAccessRules(true, false, typeof(SecurityIdentifier)))
                {
                    if (!rar.IsInherited && rar.PropagationFlags == PropagationFlags.None)
                    {
                        sec.AddAccessRule(rar);
                    }
                }
                foreach (RegistryAuditRule rar in keySec.GetAuditRules(true, false, typeof(SecurityIdentifier)))
                {
                    if (!rar.IsInherited && rar.PropagationFlags == PropagationFlags.None)
                    {
                        sec.AddAuditRule(rar);
                    }
                }
                // Serializes every section of the rebuilt descriptor, not of the key's original
                // one.
                strResult = sec.GetSecurityDescriptorSddlForm(AccessControlSections.All);
            }
            catch (Exception ex)
            {
                SCMLib.Tracer.TraceFormatInfo(SCMLib.Tracer.Level.INFO, "GetSddlInKey(" + sDefKey + "\\" + sSubKeyName + " \n Error Occurred is " + ex.ToString());
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                }
            }
            return strResult;
        }
        /// <summary>
        /// Uses the same mapping as in RegistryAuditing: unmatched names fall back to LocalMachine.
        /// </summary>
        private RegistryHive GetRegistryHiveFromString(string registryRoot)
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
    }
}
