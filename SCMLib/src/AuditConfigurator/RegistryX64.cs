/*
 * Opens a registry key with raw access flags, including the 64-bit view flag, by calling
 * RegOpenKeyEx directly. It then wraps the resulting native handle back into a managed
 * RegistryKey. To do this it reaches into framework internals by reflection: the private hkey
 * field supplies the root handle, and a non-public SafeHandle type and RegistryKey constructor
 * build the result. The constructor does all the work; callers read OpenedKey and, when it is
 * null, ErrorCode and ErrorMessage.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Reflection;
using System.Runtime.ConstrainedExecution;
using EllaVanLib;
using SCMLib;

namespace AuditConfigurator
{
    public class RegistryX64
    {

        #region Enums
        /// <summary>
        /// Values for registry access rights.
        /// </summary>
        [Flags]
        public enum ACCESS_REGISTRY
        {
            STANDARD_RIGHTS_REQUIRED = 0xF0000, // 983040
            READ_CONTROL = 0x20000,             // 131072
            SYNCHRONIZE = 0x100000,             // 1048576
            STANDARD_RIGHTS_READ = 0x20000,     // 131072
            STANDARD_RIGHTS_WRITE = 0x20000,    // 131072
            STANDARD_RIGHTS_EXECUTE = 0x20000,  // 131072
            STANDARD_RIGHTS_ALL = 0x1F0000,     // 2031616
            /// <summary>
            /// KEY_* values are combined with |. A caller passes the access bits together with one
            /// of the WOW64 view flags.
            /// </summary>
            KEY_QUERY_VALUE = 1,
            KEY_SET_VALUE = 2,
            KEY_CREATE_SUB_KEY = 4,
            KEY_ENUMERATE_SUB_KEYS = 8,
            KEY_NOTIFY = 16,
            KEY_CREATE_LINK = 32,
            KEY_WOW64_32KEY = 512,
            KEY_WOW64_64KEY = 256,
            KEY_READ = 131097,
            KEY_ALL_ACCESS = 2031679,
        }

        #endregion

        /// <summary>
        /// FieldInfo for RegistryKey's private hkey field, looked up once per instance.
        /// </summary>
        FieldInfo _fi;
        /// <summary>
        /// Owns the opened native handle that backs the returned RegistryKey.
        /// </summary>
        System.Runtime.InteropServices.SafeHandle _handle;

        RegistryKey _rootKey, _openedKey;
        /// <summary>
        /// _errorCode stays 0 when the key opened.
        /// </summary>
        string _errorMessage = string.Empty; int _errorCode;

        /// <summary>
        /// Opens a RegistryKey Object from a desired Path (with specified computer) on x64 machine.
        /// </summary>
        /// <param name="rh">Registry hive (HKLM or HKCU).</param>
        /// <param name="computer">Computer name, empty for the local one.</param>
        /// <param name="keyPath">Registry path.</param>
        /// <param name="AccessRegistryFlags">Specifies an access rights.</param>
        public RegistryX64(RegistryHive rh,
                           string computer, string keyPath, ACCESS_REGISTRY AccessRegistryFlags)
        {
            // If the private field is not found, fi is null, and the GetValue call below throws
            // out of the constructor instead of setting ErrorCode.
            _fi = GetHandleRegistryKeyFieldInfo();

            //Установка корневого ключа
            if (rh == RegistryHive.LocalMachine)
            {
                _rootKey = Registry.LocalMachine;
            }
            if (rh == RegistryHive.CurrentUser)
            {
                _rootKey = Registry.CurrentUser;
            }
            if (rh == RegistryHive.ClassesRoot)
            {
                _rootKey = Registry.ClassesRoot;
            }
            if (rh == RegistryHive.Users)
            {
                _rootKey = Registry.Users;
            }
            if (rh == RegistryHive.CurrentConfig)
            {
                _rootKey = Registry.CurrentConfig;
            }
            // The predefined root's native handle is taken from its SafeHandle without adding a
            // reference.
            SafeHandle skh = (SafeHandle)_fi.GetValue(_rootKey);

            IntPtr ikh = skh.DangerousGetHandle();

            IntPtr ik = IntPtr.Zero; int ret = 0;

            // An empty computer name opens the key under the local root. Otherwise
            // RegConnectRegistry supplies the remote root handle and the key is opened beneath it.
            if (string.IsNullOrEmpty(computer))
            {
                ret = RegOpenKeyEx(ikh, keyPath, 0, Convert.ToInt32(AccessRegistryFlags), out ik);
            }
            else
            {
                IntPtr remote;
                RegConnectRegistry(computer, ikh, out remote);
                ret = RegOpenKeyEx(remote, keyPath, 0, Convert.ToInt32(AccessRegistryFlags), out ik);
                if (remote != IntPtr.Zero)
                {
                    RegCloseKey(remote);
                }
            }
            // Zero is ERROR_SUCCESS; any other value is a Win32 error code.
            if (ret == 0) //Key Открыт
            {
                _handle = CreateSafeHandleInstance(ik);

                // Builds the RegistryKey through a constructor found with non-public binding
                // flags, passing the new SafeHandle and true.
                this._openedKey = (RegistryKey)Activator.CreateInstance(typeof(RegistryKey),
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                    new object[]
                    {
                        this._handle,
                        true
                    }, null);
            }
            else //Key НЕ Открыт
            {
                this._openedKey = null;
                _errorCode = ret;
                // The error text comes from HResultConvertToMessage for the raw return code.
                // GetSddlInKey throws an exception carrying this text.
                EllaVanLib.HResultConvertToMessage err = new HResultConvertToMessage();
                _errorMessage = err.GetMessage(_errorCode);
            }

        }

        public RegistryKey OpenedKey
        {
            get { return this._openedKey; }
        }

        public int ErrorCode { get { return this._errorCode; } }

        public string ErrorMessage { get { return this._errorMessage; } }

        /// <summary>
        /// Служит для "почти" корректного закрытия ключа
        /// </summary>
        /// <param name="hKey"></param>
        /// <returns></returns>
        private SafeHandle CreateSafeHandleInstance(IntPtr hKey)
        { 
            // Looks up an internal mscorlib type by name. If the type is absent, GetType returns
            // null and the CreateInstance call below throws.
            Assembly asm = typeof(System.Runtime.InteropServices.SafeHandle).Assembly;

            Type skh = asm.GetType("Microsoft.Win32.Win32Native+SafeHandleZeroOrMinusOneIsInvalid");

            SafeHandle handle = (SafeHandle)Activator.CreateInstance(skh,
                BindingFlags.Instance | BindingFlags.NonPublic, null,
                new object[]
                {
                    hKey,    //The RegistryKey Handle
                    true     //->the handle is invalid when Windows return code is ERROR_INVALID_HANDLE
                }, null);
            return handle;
        }
        /// <summary>
        /// Внутренний класс RegistryKey, а также поле, которое нам нужно
        /// </summary>
        /// <returns></returns>
        private FieldInfo GetHandleRegistryKeyFieldInfo()
        {
            Type mrk = typeof(RegistryKey);

            //Внутреннее "поле" RegistryKey реестровского Ключа
            FieldInfo fi = mrk.GetField("hkey", BindingFlags.NonPublic | BindingFlags.Instance);

            return fi;
        }
        #region External Methods (API)
        /// <summary>
        /// Unicode entry points, so the key path is passed as UTF-16.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegOpenKeyEx([In] IntPtr hKey, string subKey, uint options, int sam, out IntPtr phkResult);

        /// <summary>
        /// Returns a handle to the predefined key on the named machine, which RegOpenKeyEx then
        /// opens beneath.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegConnectRegistry(string machineName, IntPtr registryHandle, out IntPtr resultHandle);

        [DllImport("advapi32.dll")]
        private static extern int RegCloseKey(IntPtr hKey);
        #endregion
    }
}
