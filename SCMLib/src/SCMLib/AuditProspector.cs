/*
 * Reads the audit policy state of a local or remote machine and tests whether registry access with
 * backup semantics works there. The registry path enables SeBackupPrivilege, connects to the
 * target's HKEY_LOCAL_MACHINE and opens a key with the backup/restore option. It then decodes a
 * binary value into per-subcategory states, using AuditPolicyList to turn byte positions into
 * subcategory GUIDs. The LSA path instead asks AuditPolicy for per-category options and maps each
 * event type to a category GUID by its numeric value. Both paths fill an AuditCategoryMap with
 * AuditState entries and report failures by throwing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using EllaVanLib;
using EllaVanLib.Audit;
using Microsoft.Win32;
using SCMLib.DataCollecting;
using SCMLib.Win32Api;

namespace SCMLib
{
    public class AuditProspector
    {
        /// <summary>
        /// Win32 REG_OPTION_BACKUP_RESTORE: with it, RegCreateKeyEx ignores the requested access
        /// and opens the key for backup/restore. That access is granted only when the backup
        /// privilege is held and enabled.
        /// </summary>
        private const int REG_OPTION_BACKUP_RESTORE = 4;

        // Закрывает хэндл открытого ключа реестра
        [DllImport("advapi32")]
        private static extern int RegCloseKey(IntPtr hKey);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern int RegCreateKeyEx(
        IntPtr hKey,
        string subKey,
        int Reserved,
        string lpClass,
        int dwOptions,
        REGSAM samDesired,
        IntPtr lpSecurityAttributes,
        out IntPtr phkResult,
        out RegResult lpdwDisposition);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegConnectRegistry(
        string lpMachineName,
        RegistryHive hKey,
        out IntPtr phkResult);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegQueryValueEx(
        IntPtr hKey,
        string lpValueName,
        IntPtr lpReserved,
        ref RegistryValueKind lpType,
        byte[] lpData,
        ref int lpcbData);



        // Проверяет, есть ли сервере privilege SE_BACKUP_NAME
        public static bool TestBackupPrivilege(string serverName)
        {
            // The privilege is enabled before any key is opened, because the backup option grants
            // access only through an enabled privilege.
            Security.EnablePrivilegeByName("SeBackupPrivilege");
            IntPtr hKeyLocal = IntPtr.Zero, hKeyResult = IntPtr.Zero;
            int ret = 0;
            try
            {
                // A null serverName connects to the local registry. Any nonzero Win32 code becomes
                // a Win32Exception, so this method never returns false.
                ret = RegConnectRegistry(serverName, RegistryHive.LocalMachine, out hKeyLocal);
                if (ret != 0)
                    throw new Win32Exception(ret);
                RegResult rr;
                // An empty subkey opens the connected HKEY_LOCAL_MACHINE key itself; this open is
                // the actual test of backup access.
                ret = RegCreateKeyEx(hKeyLocal, string.Empty, 0, null,
                    REG_OPTION_BACKUP_RESTORE,
                    REGSAM.MAXIMUM_ALLOWED, IntPtr.Zero, out hKeyResult, out rr);
                if (ret != 0)
                    throw new Win32Exception(ret);
                // Only opening an existing key counts as success; if the call reports a newly
                // created key, an exception is thrown.
                if (rr != RegResult.OpenedExistingKey)
                    throw new Exception("Something wrong in TestBackupPrivilege, RegResult != RegResult.OpenedExistingKey");
            }
            finally
            {
                // Both handles are closed even when an exception escapes, and each only if it was
                // actually opened.
                if (hKeyLocal != IntPtr.Zero)
                    RegCloseKey(hKeyLocal);
                if (hKeyResult != IntPtr.Zero)
                    RegCloseKey(hKeyResult);
            }
            return true;
        }

        // Проверяет, есть ли сервере privilege SE_BACKUP_NAME, с использованием нового метода доступа к реестру
        public static bool TestBackupPrivilege2(string serverName)
        {
            // WinAPIRegistryKey does the connecting and opening; the method returns true whenever
            // neither call throws.
            WinAPIRegistryKey hKeyRemote = null, hKeyRemote2 = null;

            try
            {
                if (serverName == null)
                    // доступ к локальной машине
                    hKeyRemote = new WinAPIRegistryKey(RegistryHive.LocalMachine, true);
                else
                {
                    hKeyRemote = WinAPIRegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, serverName, true);
                }
                // Opens a subkey named HKEY_LOCAL_MACHINE under the base key; its handle is only
                // disposed and never read.
                hKeyRemote2 = hKeyRemote.OpenSubKey(@"HKEY_LOCAL_MACHINE");
            }
            finally
            {
                if (hKeyRemote != null)
                    hKeyRemote.Dispose();
                if (hKeyRemote2 != null)
                    hKeyRemote2.Dispose();
            }
            return true;
        }

        // Получает аудит через реестр
        public AuditCategoryMap GetAuditPolicyViaRegistry(string serverName, AuditPolVersion apv)
        {
            // AuditPolicyList supplies the index-to-GUID mapping for the requested OS version; its
            // tables are static, so creating an instance here costs little.
            AuditPolicyList agl = new AuditPolicyList();
            AuditCategoryMap ac = new AuditCategoryMap();


            Security.EnablePrivilegeByName("SeBackupPrivilege");
            IntPtr hKeyLocal = IntPtr.Zero, hKeyResult = IntPtr.Zero;
            try
            {
                int ret = RegConnectRegistry(serverName, RegistryHive.LocalMachine, out hKeyLocal);
                if (ret != 0)
                    throw new Win32Exception(ret);
                RegResult rr;
                // Uses the same backup-option open as TestBackupPrivilege, here on the Lsa\Audit
                // key whose default value holds the audit blob.
                ret = RegCreateKeyEx(hKeyLocal,
                    @"SYSTEM\CurrentControlSet\Control\Lsa\Audit", 0, null,
                    REG_OPTION_BACKUP_RESTORE,
                    REGSAM.MAXIMUM_ALLOWED, IntPtr.Zero, out hKeyResult, out rr);
                if (ret != 0)
                    throw new Win32Exception(ret);
                if (rr != RegResult.OpenedExistingKey)
                    throw new Exception("Something wrong in TestBackupPrivilege, RegResult != RegResult.OpenedExistingKey");

                RegistryValueKind rvk = RegistryValueKind.Unknown;
                // RegQueryValueEx reads the key's default value into a 1024-byte buffer and
                // replaces the size with the number of bytes written. A value larger than the
                // buffer fails with a nonzero code, which is thrown as a Win32Exception.
                int seatings_blob_size = 1024;
                byte[] seatings_blob = new byte[1024];
                ret = RegQueryValueEx(hKeyResult, string.Empty, IntPtr.Zero, ref rvk, seatings_blob, ref seatings_blob_size);
                if (ret != 0)
                    throw new Win32Exception(ret);
                // A blob shorter than 118 bytes is rejected before any state byte is read.
                if (seatings_blob_size < 118)
                    throw new ArgumentOutOfRangeException("смещение для получения состояний аудита категорий больше размера блоба");
                for (int sub = 0; sub <= agl.GetMaxSubcategoryIndex(apv); sub++)
                {
                    // Each subcategory takes two bytes, starting at byte 12, and only the first of
                    // the two is read. Index 0 reads byte 12, index 5 reads byte 22, and for Nt60
                    // the last index, 51, reads byte 114.
                    int offset = 12 + 2 * sub;
                    AuditState au_st = new AuditState();
                    au_st.Category = agl.GetSubcategoryByIndex(apv, sub);
                    // Bytes 0–3 map to none, success, failure and both. Any other byte leaves
                    // State at its default value, and the entry is still added.
                    switch (seatings_blob[offset])
                    {
                        case 0:
                            au_st.State = Policy.AuditEventOption.None;
                            break;
                        case 1:
                            au_st.State = Policy.AuditEventOption.Success;
                            break;
                        case 2:
                            au_st.State = Policy.AuditEventOption.Failure;
                            break;
                        case 3:
                            au_st.State = Policy.AuditEventOption.SuccessAndFailure;
                            break;
                    }
                    // Entries are added in per-OS index order, and on this path Category holds a
                    // subcategory GUID.
                    ac.Map.Add(au_st);
                }
            }
            finally
            {
                if (hKeyLocal != IntPtr.Zero)
                    RegCloseKey(hKeyLocal);
                if (hKeyResult != IntPtr.Zero)
                    RegCloseKey(hKeyResult);
            }
            return ac;
        }

        /// <summary>
        /// Reads per-category audit options through AuditPolicy, opened with view-audit-information
        /// access, instead of decoding the registry blob.
        /// </summary>
        public AuditCategoryMap GetPolicyViaLsa(string serverName)
        {
            AuditPolicyList agl = new AuditPolicyList();
            AuditCategoryMap ac = new AuditCategoryMap();
            AuditPolicy apl = new AuditPolicy(serverName, Policy.AccessMask.POLICY_VIEW_AUDIT_INFORMATION);
            Dictionary<Policy.AuditEventType, Policy.AuditEventOption> dct = apl.AuditEventTypeInformation;
            AuditState au;
            foreach (Policy.AuditEventType aet in dct.Keys)
            {
                au = new AuditState();
                // The event type's numeric value is used as the category index: 0 gives the first
                // category and 1 gives Object Access. A value above 8 throws, and entries follow
                // the dictionary's key order.
                au.Category = agl.GetCategoryByIndex((int)aet);
                au.State = dct[aet];
                ac.Map.Add(au);
            }
            return ac;
        }
    }
}
