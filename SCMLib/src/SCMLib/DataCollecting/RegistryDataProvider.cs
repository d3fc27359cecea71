/*
 * Collects a registry snapshot of a server as a lazy stream of records: one record per key under
 * HKLM\Software, HKLM\System and HKEY_USERS, each carrying the key's values and its security
 * descriptor without inherited entries. Init must run before GetData, because it builds the omit
 * patterns, the three root keys and the handles used for audit changes. GetData first works on the
 * audit settings of each root. If SetupAuditConfiguration was called, it writes an Everyone
 * success-audit rule; otherwise it checks for such a rule and warns if one is missing. It then
 * walks each root depth-first through GetRecursively. Omitted keys are yielded as failed records
 * and their subtrees are skipped.
 */
using System;
using System.Collections.Generic;
using SCMLib.ServerAnalysis;
using Microsoft.Win32;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Security.AccessControl;
using System.Diagnostics;
using System.Text.RegularExpressions;
using EllaVanLib;
using System.Security;
using System.IO;
using System.Collections;
using System.ComponentModel;

namespace SCMLib.DataCollecting
{
    public class RegistryDataProvider : RemoteRegistryCollectorProvider
    {
        /// <summary>
        /// HasWarnRules needs every one of these bits in a single rule, and ConfigureAudtitRules
        /// adds a rule with exactly these bits.
        /// </summary>
        public const RegistryRights auditFlags = RegistryRights.ChangePermissions|RegistryRights.CreateSubKey|RegistryRights.Delete|RegistryRights.SetValue|RegistryRights.TakeOwnership;
        /// <summary>
        /// Set by SetupAuditConfiguration. When true, GetData writes audit rules instead of
        /// checking them, and GetRecursively calls ResetAuditRules on omitted keys.
        /// </summary>
        private bool configureAudit = false;
        /// <summary>
        /// Built by Init from the lines of the omitregkeys resource. The patterns are upper-cased
        /// and not anchored, so a match anywhere in the upper-cased path counts.
        /// </summary>
        private IEnumerable<Regex> omitList;
        private RemotedActivator activator;

        protected bool IsUsingAgent;
        /// <summary>
        /// Handles used for reading and writing audit rules. With an agent they are separate
        /// instances made by the activator; otherwise they are the same objects as HKLM and Users.
        /// </summary>
        private WinAPIRegistryKey auditHKLM, auditHKU;
        private IIdentityTranslator idTranslator;

        /// <summary>
        /// Set by Init and disposed in Dispose.
        /// </summary>
        private WinAPIRegistryKey[] RegistryRoots;

        /// <summary>
        /// Only sets options. useBackupPrivilege is set only when the privilege list contains
        /// "SeBackupPrivilege", and Init is still needed before GetData.
        /// </summary>
        public RegistryDataProvider(ServerData serverData, ErrorHandler handler, IOmitStore omitStore, WMISnapShot.SnapshotOptions options, bool IsUsingAgent)
            : base(serverData, handler, omitStore)
        {
            isLocal = options.IsLocal;
            idTranslator = options.IdentityTranslator;
            this.IsUsingAgent = IsUsingAgent;
            if (options.Privileges.Contains("SeBackupPrivilege"))
            {
                useBackupPrivilege = true;
            }
        }
        /// <summary>
        /// The Everyone SID, compared against audit rule identities in HasWarnRules.
        /// </summary>
        static readonly SecurityIdentifier worldSid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
        public override string[] WMIClassList
        {
            get { return new string[] { "KTRegistrySnap" }; }
        }
        /// <summary>
        /// Nothing runs until the result is enumerated. If the class name matches the omit store,
        /// one failed record is yielded and the walk is skipped.
        /// </summary>
        public override IEnumerable<RecordBuilder> GetData()
        {
            RecordBuilder firstRecord = new RecordBuilder(serverData.ServerName, App.Current.WMICollectorNamespace, WMIClassList[0]);
            if (IsObjMatchToOmit(WMIClassList[0]))
            {
                firstRecord.IsFailed = true;
                yield return firstRecord;    
                yield break;
            }
            bool alarm = false;
            // First pass over the roots: either write audit rules or check them. In check mode
            // each root is still opened, and the check is skipped once alarm is set.
            foreach (var i in RegistryRoots)
            {
                if (configureAudit)
                    ConfigureAudtitRules(i);
                else
                    using (var rk = i.Parent.OpenSubKey(i.Name, REGSAM.ACCESS_SYSTEM_SECURITY | i.DefaultREGSAM))
                        if (!alarm)
                        {
                            // Reads only the SACL, which is why the key is opened with
                            // ACCESS_SYSTEM_SECURITY.
                            RegistrySecurity rs = new RegistrySecurity();
                            rs.SetSecurityDescriptorBinaryForm(rk.RemotedGetAccessControl(AccessControlSections.Audit));
                            // The first root without a qualifying rule sets alarm, so the warning
                            // is reported at most once per call. It names both hives and uses the
                            // HKLM path for the record.
                            if (!HasWarnRules(rs.GetAuditRules(true, true, typeof(SecurityIdentifier))))
                            {
                                alarm = true;
                                errorHandler(String.Format(Properties.Resources.RegistryAuditWarning, "HKEY_LOCAL_MACHINE" ,"HKEY_USERS"), -1, PrepareFirstRecord(HKLM.Name), this.ToString());
                            }
                        }
            }
            // Second pass: yields the records of each root's whole subtree in turn.
            foreach (var i in RegistryRoots)
            {
                foreach (var j in GetRecursively(i,null))
                    yield return j;
            }
        }

        public override void SetupAuditConfiguration()
        {
            configureAudit = true;
        }

        /// <summary>
        /// Builds the record passed to errorHandler for audit warnings and failures, keyed by the
        /// given path.
        /// </summary>
        private RecordBuilder PrepareFirstRecord(string path)
        {
            RecordBuilder record = new RecordBuilder(serverData.ServerName, App.Current.WMICollectorNamespace, WMIClassList[0], true);
            record.SetKeyProperty(SCM.PRIMARY_KEY_PROPERTY, path);
            record.AddProperty("Path", path);
            return record;
        }

        /// <summary>
        /// Returns true for the first rule that is for Everyone, audits success, inherits to
        /// subkeys and covers all auditFlags bits. A rule with SetValue alone therefore returns
        /// false.
        /// </summary>
        private static bool HasWarnRules(AuthorizationRuleCollection rules)
        {
            foreach (RegistryAuditRule rule in rules)
            {
                if (rule.IdentityReference == worldSid
                    && (rule.AuditFlags & AuditFlags.Success) != 0
                    && (rule.InheritanceFlags & InheritanceFlags.ContainerInherit) != 0
                    && (rule.RegistryRights & auditFlags) == auditFlags)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Writes nothing if a qualifying rule already exists; otherwise it adds one to the SACL
        /// read through the audit handle and writes it back. A failure goes to errorHandler and is
        /// also traced when the handler returns true.
        /// </summary>
        private void ConfigureAudtitRules(WinAPIRegistryKey i)
        {
            try
            {
                using (var rk = GetRemoteRegistryKey(i))
                {
                    RegistrySecurity rs = new RegistrySecurity();
                    rs.SetSecurityDescriptorBinaryForm(rk.RemotedGetAccessControl(AccessControlSections.Audit));
                    if (HasWarnRules(rs.GetAuditRules(true, true, typeof(System.Security.Principal.SecurityIdentifier)))) return;
                    rs.AddAuditRule(new RegistryAuditRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), auditFlags, InheritanceFlags.ContainerInherit, PropagationFlags.None, AuditFlags.Success));
                    rk.RemotedSetAccessControl(rs.GetSecurityDescriptorBinaryForm());
                }
            }
            catch (Exception ex)
            {
                string strResult = String.Format(Properties.Resources.RegistryAuditConfigurationFailure, i, serverData.ServerName, ex.Message);
                if (errorHandler(strResult, ServerInfoProvider.GetVaildErrorCodeFromException(ex), PrepareFirstRecord(i.Path), this.ToString()))
                    Trace.TraceError("{0}{1}{2}", Environment.NewLine, strResult, ex);
            }
        }

        /// <summary>
        /// Picks auditHKLM for the LocalMachine hive and auditHKU otherwise, and drops the first
        /// path segment. "HKEY_LOCAL_MACHINE\Software" becomes "Software"; a path with no backslash
        /// gives IndexOf -1, so the whole path is used.
        /// </summary>
        private WinAPIRegistryKey GetRemoteRegistryKey(WinAPIRegistryKey i)
        {
            return (i.Hive == RegistryHive.LocalMachine ? auditHKLM : auditHKU).OpenSubKey(i.Path.Substring(i.Path.IndexOf('\\') + 1), REGSAM.ACCESS_SYSTEM_SECURITY | i.DefaultREGSAM);
        }
        /// <summary>
        /// Rereads the SACL each call. It writes back only when AreAuditRulesProtected equals
        /// disableInheritance, and then sets protection to the opposite value with
        /// preserveInheritance false. Errors are only traced, not sent to errorHandler.
        /// </summary>
        private void SetAuditProtectionRules(WinAPIRegistryKey i,bool disableInheritance)
        {
            try
            {
                using (var rk = GetRemoteRegistryKey(i))
                {
                    RegistrySecurity rs = new RegistrySecurity();
                    rs.SetSecurityDescriptorBinaryForm(rk.RemotedGetAccessControl(AccessControlSections.Audit));
                    if (rs.AreAuditRulesProtected != disableInheritance) return;
                    rs.SetAuditRuleProtection(!disableInheritance, false);
                    rk.RemotedSetAccessControl(rs.GetSecurityDescriptorBinaryForm());
                }
            }
            catch (Exception ex)
            {
                string strResult = String.Format(Properties.Resources.RegistryAuditConfigurationFailure, i, serverData.ServerName, ex.Message);
                Trace.TraceError("{0}{1}{2}", Environment.NewLine, strResult, ex);
            }
        }
        /// <summary>
        /// The second call rereads the descriptor, so it sees what the first call wrote.
        /// </summary>
        private void ResetAuditRules(WinAPIRegistryKey i)
        {
            SetAuditProtectionRules(i, true);
            SetAuditProtectionRules(i, false);
        }

        public override string ToString()
        {
            return "RegistryDataProvider";
        }
                    
        /// <summary>
        /// Each line is escaped with Regex.Escape around a placeholder that stands in for "*", and
        /// the placeholder is then replaced. The whole pattern is upper-cased to match
        /// IsOmittedKey, which upper-cases the path.
        /// </summary>
        private static Regex[] OmitItems(string[] rawList)
        {
            Regex[] result = new Regex[rawList.Length];
            string asterisk = @"{asterisk}";
            for (int i=0; i<rawList.Length; ++i)
                result[i] = new Regex(Regex.Escape(rawList[i].Replace("*", asterisk)).Replace(asterisk, ".*").ToUpper());
            return result;
        }
        /// <summary>
        /// True if any omit pattern matches the upper-cased path; false for an empty list.
        /// </summary>
        private bool IsOmittedKey(string path)
        {
            foreach (Regex r in omitList)
                if (r.IsMatch(path.ToUpper()))
                    return true;
            return false;
        }

        /// <summary>
        /// Runs base.Init first, then builds the omit patterns, adds KEY_WOW64_64KEY so the 64-bit
        /// view is read, and gives Users the same access flags.
        /// </summary>
        public override void Init()
        {
            base.Init();
            omitList = OmitItems(Properties.Resources.omitregkeys.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
            
            HKLM.DefaultREGSAM |= REGSAM.KEY_WOW64_64KEY;
            Users.DefaultREGSAM = HKLM.DefaultREGSAM;
            HKLM.DefaultREGSAM = HKLM.DefaultREGSAM;
            // Users.OpenSubKey("") is the HKEY_USERS root itself.
            RegistryRoots = new WinAPIRegistryKey[]
            {
                HKLM.OpenSubKey("Software"),
                HKLM.OpenSubKey("System"),
                Users.OpenSubKey("")
            };
            // With an agent, the audit handles are created through the activator with the same
            // access flags; return skips the local assignment below.
            if (IsUsingAgent)
            {
                activator = new RemotedActivator();
                auditHKLM = activator.CreateInstance<WinAPIRegistryKey>(RegistryHive.LocalMachine, true);
                auditHKU = activator.CreateInstance<WinAPIRegistryKey>(RegistryHive.Users, true);
                auditHKLM.DefaultREGSAM = auditHKU.DefaultREGSAM = HKLM.DefaultREGSAM;
                return;
            }
            auditHKLM = HKLM;
            auditHKU = Users;
        }
        /// <summary>
        /// Disposes the roots and the activator only when isDisposing is true. auditHKLM and
        /// auditHKU are not disposed here.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            base.Dispose(isDisposing);
            if (isDisposing)
            {
                if (RegistryRoots != null)
                {
                    foreach (var root in RegistryRoots)
                        if (root != null) root.Dispose();
                }
                if (activator != null) activator.Dispose();
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// A null or empty subkey means the key itself is the current key; otherwise the child is
        /// opened. Records come in preorder, parent before children. The finally block disposes
        /// currKey, which for a root call is the root itself, only after its whole subtree has been
        /// enumerated.
        /// </summary>
        private IEnumerable<RecordBuilder> GetRecursively(WinAPIRegistryKey key, string subkey)
        {
            WinAPIRegistryKey currKey = null;
            RecordBuilder keyRecord = null;
            bool isMatchedToOmit = false;
            try
            {
                try
                {
                    keyRecord = new RecordBuilder(serverData.ServerName, App.Current.WMICollectorNamespace, WMIClassList[0]);
                    if (!String.IsNullOrEmpty(subkey))
                    {
                        keyRecord.AddProperty("Path", key.Path + @"\" + subkey);
                        keyRecord.SetKeyProperty(SCM.PRIMARY_KEY_PROPERTY, key.Path + @"\" + subkey); 
                        currKey = key.OpenSubKey(subkey);
                    }
                    else
                    {
                        currKey = key;
                        keyRecord.AddProperty("Path", currKey.Path);
                        keyRecord.SetKeyProperty(SCM.PRIMARY_KEY_PROPERTY, currKey.Path); 
                    }
                    // Built as "name(TYPE)":"value"; entries. A DWORD named Port holding 8080 adds
                    // "Port(REG_DWORD)":"8080";. Values of Unknown kind are left out.
                    string values = String.Empty;
                    foreach (string s in currKey.GetValueNames())
                    {
                        RegistryValueKind rk;
                        object o = currKey.GetValue(s, out rk, null);
                        // DWORD and QWORD values come back signed, so they are cast to unsigned:
                        // 0xFFFFFFFF prints as 4294967295, not -1.
                        if (rk == RegistryValueKind.DWord)
                            o = (UInt32)(Int32)o;
                        if (rk == RegistryValueKind.QWord)
                            o = (UInt64)(Int64)o;
                        if (rk != RegistryValueKind.Unknown)
                            values += String.Format("\"{0}\":\"{1}\";", AD_Utils.EscapeString(String.Format(@"{0}({1})", s, (RegistryValueType)rk), false), AD_Utils.EscapeString(o.ToString(),false));
                    }

                    keyRecord.AddPropertyWithUnescapedValue("Values", values);
                    RegistrySecurity rs = new RegistrySecurity();
                    // Security holds the full descriptor minus inherited entries, as hex with no
                    // dashes.
                    rs.SetSecurityDescriptorBinaryForm(currKey.RemotedGetAccessControl(AccessControlSections.All));
                    RegistrySecurity rs1 = WinAPIRegistryKey.RemoveInheritedACLs(rs);
                    keyRecord.AddProperty("Security", BitConverter.ToString(rs1.GetSecurityDescriptorBinaryForm()).Replace("-", string.Empty));
                    
                    // A key counts as omitted if the record matches the omit store or the path
                    // matches omitList.
                    isMatchedToOmit = IsObjMatchToOmit(keyRecord) || IsOmittedKey(currKey.Path);
                }
                catch (Exception ex)
                {
                    // Errors are reported unless the composed path equals "HKEY_USERS", compared
                    // without case.
                    if (!(subkey != null && String.Compare(key.Path + @"\" + subkey, "HKEY_USERS", true) == 0))
                    {
                        string strResult = String.Format("{0}Registry data collection error: {1}; server: {2}; key: {3}", Environment.NewLine, ex, serverData.ServerName,
                        (!String.IsNullOrEmpty(subkey) ? key.Path + @"\" + subkey : key.Path));
                        if (keyRecord != null)
                        {
                            isMatchedToOmit = IsObjMatchToOmit(keyRecord);
                            keyRecord.IsFailed = true;
                        }
                        if (!isMatchedToOmit)
                        {
                            // Win32 errors 2 and 3 (file or path not found) and
                            // FileNotFoundException are only traced and never passed to
                            // errorHandler.
                            if (ex is Win32Exception && ((ex as Win32Exception).NativeErrorCode == 2 || (ex as Win32Exception).NativeErrorCode == 3) || ex is FileNotFoundException)
                            {
                                Trace.TraceError(strResult);
                            }
                            else
                            {
                                if (errorHandler(String.Format(Properties.Resources.RegistryDataProvError, ex.Message, key.Path), ServerInfoProvider.GetVaildErrorCodeFromException(ex), keyRecord, this.ToString()))
                                    Trace.TraceError(strResult);
                            }
                        }
                    }
                } 
                // A record that did not fail is marked failed when it is omitted, so omitted keys
                // are still yielded, flagged as failed.
                if (keyRecord != null && !keyRecord.IsFailed)
                {
                    keyRecord.IsFailed = isMatchedToOmit;
                }
                if (keyRecord != null)
                {
                    yield return keyRecord;
                }
                // If opening the key failed there is nothing to descend into.
                if (currKey == null)
                {
                    yield break;
                }
                
                // Recurses only into keys that are not omitted; in audit mode an omitted key gets
                // ResetAuditRules instead.
                if (!isMatchedToOmit)
                {      
                    foreach (var i in currKey.GetSubKeyNames())
                        foreach (RecordBuilder j in GetRecursively(currKey, i))
                            yield return j;
                }
                else if (configureAudit)
                    ResetAuditRules(currKey);
            }
            finally
            {
                if (currKey != null)
                    currKey.Dispose();
            }
        }

        /// <summary>
        /// Members are in REG_* numeric order 0 to 11, so casting a RegistryValueKind gives the
        /// type name written into Values.
        /// </summary>
        private enum RegistryValueType : int
        {
            REG_NONE,
            REG_SZ,
            REG_EXPAND_SZ,
            REG_BINARY,
            REG_DWORD,
            REG_DWORD_BIG_ENDIAN,
            REG_LINK,
            REG_MULTI_SZ,
            REG_RESOURCE_LIST,
            REG_FULL_RESOURCE_DESCRIPTOR,
            REG_RESOURCE_REQUIREMENTS_LIST,
            REG_QWORD
        }
    }
}
