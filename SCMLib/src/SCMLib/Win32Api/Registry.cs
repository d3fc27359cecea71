/*
 * Declares advapi32 registry functions that work on raw HKEY handles held as IntPtr. Each returns
 * a Win32 error code directly, 0 on success, rather than through SetLastError, so callers check
 * that value. Every handle these calls hand out has to be closed with RegCloseKey.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Text;
using Microsoft.Win32;
using SCMLib.DataCollecting;

namespace SCMLib.Win32Api
{
    /// <summary>
    /// advapi32 registry calls on raw key handles.
    /// </summary>
    public static class Registry
    {
        /// <summary>
        /// A null lpMachineName connects to the local computer; the returned handle is the root of
        /// hKey on that machine.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        public static extern int RegConnectRegistry(string lpMachineName, RegistryHive hKey, out IntPtr phkResult);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        public static extern int RegOpenKeyEx(IntPtr hKey, string lpSubKey, int ulOptions, REGSAM samDesired, out IntPtr phkResult);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        public static extern int RegCreateKey(IntPtr hKey, string lpSubKey, out IntPtr phkResult);

        /// <summary>
        /// lpdwDisposition tells whether the key was created or an existing one was opened; a null
        /// SecurityAttributes gives the key a default descriptor.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        public static extern int RegCreateKeyEx(IntPtr hKey, string lpSubKey, int reserved, string lpClass, int dwOptions, REGSAM samDesired,
            Security.SecurityAttributes lpSecurityAttributes, out IntPtr phkResult, out RegResult lpdwDisposition);

        [DllImport("advapi32.dll")]
        public static extern int RegCloseKey(IntPtr hKey);

        [DllImport("advapi32.dll")]
        public static extern int RegFlushKey(IntPtr hKey);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        public static extern int RegQueryInfoKey(IntPtr hKey, StringBuilder lpClass, ref int lpcClass, IntPtr lpReserved,
            out int lpcSubKeys, out int lpcbMaxSubKeyLen, out int lpcbMaxClassLen, out int lpcValues,
            out int lpcbMaxValueNameLen, out int lpcbMaxValueLen, out int lpcbSecurityDescriptor, IntPtr lpftLastWriteTime);

        /// <summary>
        /// lpcbData is in bytes both ways: in, the size of lpData; out, the size of the data.
        /// Passing a null lpData only asks for that size.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        public static extern int RegQueryValueEx(IntPtr hKey, string lpValueName, IntPtr lpReserved, ref RegistryValueKind lpType, byte[] lpData, ref int lpcbData);

        /// <summary>
        /// lpData points to unmanaged memory the caller fills; cbData counts bytes, and string data
        /// includes its terminating null characters.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        public static extern int RegSetValueEx(IntPtr hKey, string lpValueName, int reserved, RegistryValueKind dwType, IntPtr lpData, int cbData);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        public static extern int RegDeleteValue(IntPtr hKey, string lpValueName);

        /// <summary>
        /// KEY_WOW64_32KEY or KEY_WOW64_64KEY in samDesired picks which registry view the key is
        /// deleted from.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        public static extern int RegDeleteKeyEx(IntPtr hKey, string lpSubKey, REGSAM samDesired, int reserved);

        /// <summary>
        /// lpcName is in characters: in, the capacity of lpName; out, the name length without its
        /// terminating null. Enumeration ends when the call returns ERROR_NO_MORE_ITEMS.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        public static extern int RegEnumKeyEx(IntPtr hKey, int dwIndex, StringBuilder lpName, ref int lpcName, IntPtr lpReserved, IntPtr lpClass, IntPtr lpcClass, IntPtr lpftLastWriteTime);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        public static extern int RegEnumValue(IntPtr hKey, int dwIndex, StringBuilder lpValueName, ref int lpcValueName, IntPtr lpReserved, IntPtr lpType, IntPtr lpData, IntPtr lpcbData);

        [DllImport("advapi32.dll")]
        public static extern int RegQueryReflectionKey(IntPtr hBase, [MarshalAs(UnmanagedType.Bool)] out bool bIsReflectionDisabled);

        /// <summary>
        /// Loading and unloading a hive file require SeBackupPrivilege and SeRestorePrivilege to be
        /// enabled in the caller's token.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        public static extern int RegLoadKey(IntPtr hKey, string lpSubKey, string lpFile);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        public static extern int RegUnLoadKey(IntPtr hKey, string lpSubKey);

        /// <summary>
        /// With a buffer that is too small, the call fails and sets lpcbSecurityDescriptor to the
        /// size needed, so callers can query the size first.
        /// </summary>
        [DllImport("advapi32.dll")]
        public static extern int RegGetKeySecurity(IntPtr hKey, SecurityInfos securityInformation, byte[] pSecurityDescriptor, ref int lpcbSecurityDescriptor);

        [DllImport("advapi32.dll")]
        public static extern int RegSetKeySecurity(IntPtr hKey, Security.SecurityInfo securityInformation, byte[] pSecurityDescriptor);
    }
}
