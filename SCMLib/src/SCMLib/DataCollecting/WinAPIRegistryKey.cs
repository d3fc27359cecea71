/*
 * Wraps a native registry key handle in an object deriving from ImmortalMarshalByRefObj that
 * reads, writes, enumerates and secures keys and values through the Win32Api.Registry and
 * Win32Api.Security calls. A base key comes from a hive, either through the public constructor or
 * through OpenRemoteBaseKey, and each fixes the target platform, hive, display name and path in
 * that order. OpenSubKey then builds child objects that inherit those settings, extend the
 * parent's Path and keep a delegate that yields their parent. The private constructor caches
 * subkey and value counts and maximum name lengths, which GetRegEntryNames uses to size its
 * buffers. When the backup/restore flag is set, an access-denied open falls back to a create call
 * with the backup-restore option. Handles are released by Close, Dispose or the finalizer.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.IO;
using System.Security.AccessControl;
using SCMLib.Win32Api;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Data;
using System.ServiceProcess;
using remotinghost;
using System.Management;
using System.Globalization;
using ICSharpCode.SharpZipLib;

namespace SCMLib.DataCollecting
{
    public class WinAPIRegistryKey : ImmortalMarshalByRefObj,IDisposable
    {
        

        /// <summary>
        /// Own name of the key. OpenSubKey sets it to the last path segment after construction, and
        /// getkeyprop overwrites it with the class buffer returned by RegQueryInfoKey.
        /// SetPrefixName puts the hive name here only while it is null or empty, and myRegOpenKeyEx
        /// compares it with HKEY_CURRENT_USER.
        /// </summary>
        private string name = null;
        /// <summary>
        /// Native handle used by every call; Close resets it to IntPtr.Zero. For a key from the
        /// public constructor it is the RegistryHive value itself, cast to a handle.
        /// </summary>
        private IntPtr keyHandle;
        /// <summary>
        /// Filled by getkeyprop from RegQueryInfoKey: subkey count, longest subkey name, value
        /// count and longest value name. All stay at their defaults if the access mask skipped the
        /// query.
        /// </summary>
        private int ssnbmaxlen=0;
        private int ssnblen;
        private int valuecount;
        private int vnmaxlen;
        /// <summary>
        /// When true, an access-denied open is retried as a backup-restore create, and the restore
        /// privilege is enabled before opens and SACL reads. Children copy it from the key that
        /// opens them.
        /// </summary>
        private bool useBackupRestorePrivelege = false;
        /// <summary>
        /// Shared signature of RegEnumKeyEx and RegEnumValue, so GetRegEntryNames can run one
        /// enumeration loop for both subkey names and value names.
        /// </summary>
        private delegate int NameEnumerator(IntPtr regHandle, int index, System.Text.StringBuilder nameBuf, ref int nmaxlen);
        private delegate WinAPIRegistryKey ParentGetter();

        /// <summary>
        /// Null for base keys. For subkeys it either returns the opening key or reopens the
        /// intermediate path; see OpenSubKey.
        /// </summary>
        private ParentGetter RKParent=null;
        /// <summary>
        /// Full display path, starting with the hive name, e.g. HKEY_LOCAL_MACHINE\A\B.
        /// OpenSubKeyHandle uppercases it to match against supportSystemInfo.
        /// </summary>
        private string path=null;

        /// <summary>
        /// Pairs of a path prefix and a platform. GetSystemProfileInfo returns the prefix of the
        /// first entry whose CheckSystemProfileInfo accepts a target path on the current
        /// TargetPlatform.
        /// </summary>
        private static readonly RegistryPathMapping[] supportSystemInfo = new RegistryPathMapping[]
        {
            new RegistryPathMapping(StringResolver.axq(1787408082), new PlatformInfo(52, 64)),
            new RegistryPathMapping(StringResolver.axq(1787408082), new PlatformInfo(60, 64)),
            new RegistryPathMapping(StringResolver.axq(1787408096), new PlatformInfo(52, 64)),
            new RegistryPathMapping(StringResolver.axq(1787408096), new PlatformInfo(60, 64)),
            new RegistryPathMapping(StringResolver.axq(1787407929), new PlatformInfo(60, 64))
        };

        /// <summary>
        /// user defined key access rights
        /// </summary>
        public REGSAM liteSam = REGSAM.KEY_EXECUTE;

        /// <summary>
        /// Standard Win32 error codes: access denied, file not found and path not found.
        /// SubKeyExist and the tolerant delete overloads test returns against them.
        /// </summary>
        public const int eAccessDenied = 5;
        public const int eFileNotFound = 2;
        public const int ePathNotFound = 3;

        /// <summary>
        /// Win32 codes for a buffer that is too small for the security descriptor, a name that does
        /// not fit, and the end of an enumeration.
        /// </summary>
        private const int ERROR_INSUFFICIENT_BUFFER = 122;
        private const int ERROR_MORE_DATA = 234;
        private const int ERROR_NO_MORE_ITEMS = 259;

        private NameEnumerator GetSubKeysDele = new NameEnumerator(RegEnumKeyEx);
        private NameEnumerator GetValuesDele = new NameEnumerator(RegEnumValue);



        /// <summary>
        /// Access mask for base keys, and the default for subkeys opened without an explicit mask.
        /// ACCESS_SYSTEM_SECURITY lets GetAccessControl read the SACL when Audit is asked for.
        /// </summary>
        public const REGSAM DefREGSAM = REGSAM.KEY_QUERY_VALUE | REGSAM.KEY_ENUMERATE_SUB_KEYS | REGSAM.KEY_READ | REGSAM.ACCESS_SYSTEM_SECURITY;

        private REGSAM defaultREGSAM = DefREGSAM;


        /// <summary>
        /// Takes ownership of an already opened handle. It runs getkeyprop only when perms shares a
        /// bit with KEY_EXECUTE. Without the query, the counts stay zero and GetRegEntryNames
        /// starts with one-character buffers.
        /// </summary>
        private WinAPIRegistryKey(IntPtr keyHandle, REGSAM perms, bool useBackupRestorePrivelege)
        {
            this.keyHandle = keyHandle;
            this.DefaultREGSAM = perms;
            this.useBackupRestorePrivelege = useBackupRestorePrivelege;

            if ((this.DefaultREGSAM & REGSAM.KEY_EXECUTE) != 0)
                getkeyprop();
        }

        /// <summary>
        /// Opens the hive of this computer (its predefined key handle).
        /// </summary>
        public WinAPIRegistryKey(RegistryHive registryHive, bool useBackupRestorePrivelege)
            : this(new IntPtr((int)registryHive), DefREGSAM, useBackupRestorePrivelege)
        {
            // The platform must be set before SetPrefixName, which reads
            // TargetPlatform.AddressWidth to decide on KEY_WOW64_64KEY.
            SetPlatformInstance(PlatformInfo.GetComputerPlatforom(null));
            SetHive(registryHive);
            SetPrefixName(registryHive);
        }

        public override string ToString()
        {
            return this.Path;
        }

        /// <summary>
        /// True only if, for every listed name, both keys agree on whether it exists. Where it
        /// exists, the decoded kinds must match, and values are compared with Equals unless the
        /// kind is Unknown. Binary, multi-string and malformed DWord/QWord data decode as Unknown,
        /// so their contents are not compared. An empty name list returns true. Each ValueExists
        /// call enumerates all value names of the key.
        /// </summary>
        public bool ValuesEquals(WinAPIRegistryKey ext, params string[] valNames)
        {
            foreach (string VN in valNames)
            {
                if (ValueExists(VN) != ext.ValueExists(VN))
                    return false;
                else if (ValueExists(VN))
                {
                    RegistryValueKind lRVK;
                    RegistryValueKind rRVK;

                    Object lval = GetValue(VN, out lRVK);
                    Object rVal = ext.GetValue(VN, out rRVK);

                    if (lRVK != rRVK)
                        return false;

                    if (lRVK != RegistryValueKind.Unknown && !lval.Equals(rVal))
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Called only when an open was denied. The BackupRestore option lets the backup/restore
        /// privileges bypass the key's ACL. If the call reports a newly created key instead of an
        /// existing one, an InvalidOperationException is thrown. The reserved argument is not
        /// forwarded; 0 is passed.
        /// </summary>
        private int myRegCreateKeyEx(IntPtr keyBase, String subKey, int reserved, REGSAM permissions,out IntPtr result)
        {
            RegResult disp;
            int retval = Win32Api.Registry.RegCreateKeyEx(keyBase, subKey, 0, null, (Int32)RegOption.BackupRestore,
                                                   permissions, null, out result, out disp);
            if (retval == 0 && disp != RegResult.OpenedExistingKey)
            {
                throw new InvalidOperationException(String.Format("Expected to RegOpenKeyEx a registry subkey. Instead, we created a new registry subkey. Result: {0}",
                                                                  disp));
            }
            return retval;
        }

        private int myRegOpenKeyEx(IntPtr keyBase, String subKey, int reserved, REGSAM permissions, out IntPtr result)
        {
            int retval = Win32Api.Registry.RegOpenKeyEx(keyBase, subKey, reserved, permissions, out result);
            // The fallback needs three things: the flag is set, this key's Name is not
            // HKEY_CURRENT_USER (compared case-insensitively), and the open failed with access
            // denied. Any other result is returned unchanged.
            if (this.useBackupRestorePrivelege && string.Compare(this.Name, "HKEY_CURRENT_USER", true) != 0 && retval == eAccessDenied)
            {
                return myRegCreateKeyEx(keyBase, subKey, reserved, permissions, out result);
            }
            return retval;
        }

        /// <summary>
        /// Whether or not this registry are registry reflection
        /// </summary>
        public bool IsReflectionDisabled
        {
            // Asks the system whether registry reflection is disabled for this handle. A nonzero
            // return becomes a Win32Exception.
            get
            {
                bool disabled;
                int ret = Win32Api.Registry.RegQueryReflectionKey(keyHandle, out disabled);
                if (ret != 0)
                    throw new Win32Exception(ret);
                return disabled;
            }
        }

        /// <summary>
        /// The path of a key relative to a base key
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
        }


        /// <returns>the count of subkeys</returns>
        public int SubKeyCount
        {
            // Value cached when the key was opened, or refreshed by LoadKey or UnLoadKey; it does
            // not track later changes. ValueCount works the same way.
            get
            {
                return ssnblen;
            }
        }

        public int ValueCount
        {
            get
            {
                return valuecount;
            }
        }

        /// <summary>
        /// A class-buffer length of 0 is passed, together with a null reserved pointer and
        /// last-write-time pointer. The maximum class length, maximum value data length and
        /// descriptor size go into throwaway locals. Any error is passed to NetApi.ThrowIfError.
        /// </summary>
        private void getkeyprop()
        {
            StringBuilder strb = new StringBuilder();
            int llength = 0;
            int dt1, dt2, dt3;
            NetApi.ThrowIfError(Win32Api.Registry.RegQueryInfoKey(
                keyHandle, strb, ref llength, System.IntPtr.Zero,
                out ssnblen, out ssnbmaxlen, out dt1,
                out valuecount, out vnmaxlen, out dt2, out dt3, System.IntPtr.Zero));

            this.name = strb.ToString();
        }

        public object GetValue(string p)
        {
            RegistryValueKind tRVK;
            return GetValue(p, out tRVK);
        }

        /// <summary>
        /// A non-null def makes a failed lookup return def instead of raising an error; see
        /// GetValueRaw.
        /// </summary>
        public object GetValue(string p, object def)
        {
            RegistryValueKind tRVK;
            return GetValue(p, out tRVK, def);
        }

        public bool ValueExists(string valueName)
        {
            // Enumerates every value name and compares case-insensitively with invariant culture,
            // so the cost grows with the number of values.
            return Array.Exists(this.GetValueNames(), delegate(String s) { return String.Compare(s, valueName, true, System.Globalization.CultureInfo.InvariantCulture) == 0; });
        }

        /// <summary>
        /// Reads the raw bytes and decodes them by kind. A 4-byte DWord {2A,00,00,00} gives 42 and
        /// an 8-byte QWord gives a long; any other length sets type to Unknown and returns null. A
        /// String is cut at its first NUL, so "abc\0x" gives "abc". An ExpandString only loses
        /// trailing NULs and is not expanded. Every other kind, MultiString included, returns the
        /// raw bytes with type set to Unknown.
        /// </summary>
        public object GetValue(string name, out RegistryValueKind type, object def = null)
        {
            byte[] data = GetValueRaw(name, out type, def);
            // Null comes back only when the query failed and def was non-null.
            if (data == null)
            {
                return def;
            }

            switch (type)
            {
                case RegistryValueKind.DWord:
                    if (data.Length != 4)
                    {
                        type = RegistryValueKind.Unknown;
                        return null;
                    }
                    return BitConverter.ToInt32(data, 0);
                case RegistryValueKind.ExpandString:
                    return RawBytesToString(data).TrimEnd('\0');
                case RegistryValueKind.String:
                    var fin = RawBytesToString(data);
                    if (fin.IndexOf('\0') >= 0)
                    {
                        fin = fin.Substring(0, fin.IndexOf('\0'));
                    }
                    return fin.Trim('\0');
                case RegistryValueKind.QWord:
                    if (data.Length != 8)
                    {
                        type = RegistryValueKind.Unknown;
                        return null;
                    }
                    return BitConverter.ToInt64(data, 0);
                default:
                    type = RegistryValueKind.Unknown;
                    return data;
            }
        }

        /// <summary>
        /// Decodes the bytes as UTF-16 little-endian, the encoding the wide registry calls use.
        /// </summary>
        private static string RawBytesToString(byte[] bytes)
        {
            return new StreamReader(new MemoryStream(bytes), Encoding.Unicode).ReadToEnd();
        }

        /// <summary>
        /// Makes two calls: the first, with a null buffer, only reports the data size and kind; the
        /// second reads into an array of that size. If the first call fails with a non-null def,
        /// null is returned. With a null def, the code goes to NetApi.ThrowIfError. If the value
        /// grows between the two calls, the second one fails and throws Win32Exception.
        /// </summary>
        private byte[] GetValueRaw(string name, out RegistryValueKind type, object def)
        {
            type = RegistryValueKind.Unknown;
            int size = 0;
            int ret = Win32Api.Registry.RegQueryValueEx(keyHandle, name, IntPtr.Zero, ref type, null, ref size);
            if (ret != 0)
            {
                if (def != null)
                    return null;
                NetApi.ThrowIfError(ret);
            }
            byte[] data = new byte[size];
            ret = Win32Api.Registry.RegQueryValueEx(keyHandle, name, IntPtr.Zero, ref type, data, ref size);
            if (ret != 0) throw new Win32Exception(ret);
            return data;
        }

        private PlatformInfo platformtype;

        public PlatformInfo TargetPlatform
        {
            get
            {
                return this.platformtype;
            }
        }

        private void SetPlatformInstance(PlatformInfo p)
        {
            this.platformtype = p;
        }

        /// <summary>
        /// Connects to the specified hive on the remote computer.
        /// </summary>
        public static WinAPIRegistryKey OpenRemoteBaseKey(RegistryHive registryHive, string computerName, bool useBackupRestorePrivelege)
        {          
            IntPtr myKey;
            int result = Win32Api.Registry.RegConnectRegistry(computerName, registryHive, out myKey);
            if (result != 0)
            {
                throw new Win32Exception(result);
            }

            WinAPIRegistryKey rk = new WinAPIRegistryKey(myKey, DefREGSAM, useBackupRestorePrivelege);
            rk.SetPlatformInstance(PlatformInfo.GetComputerPlatforom(computerName));
            rk.SetHive(registryHive);
            rk.SetPrefixName(registryHive);
            return rk;
        }

        /// <summary>
        /// Invokes the stored delegate on each access. For a subkey opened with a multi-segment
        /// name, every access opens a new key object for the intermediate path.
        /// </summary>
        public WinAPIRegistryKey Parent
        {
            get
            {
                if (this.RKParent == null)
                    return null;

                return RKParent();
            }
        }

        public string Path
        {
            get
            {
                return this.path;
            }
        }

        /// <summary>
        /// Rebuilds path from the parent's path and the own name, so Parent must not be null.
        /// </summary>
        private void SetPath()
        {
            this.path = string.Format(@"{0}\{1}", this.Parent.path, name);
        }

        /// <summary>
        /// Opens a subkey with the requested name and access rights.
        /// </summary>
        /// <returns>The opened subkey</returns>
        public WinAPIRegistryKey OpenSubKey(string name, REGSAM sam)
        {
            Win32Api.Security.EnablePrivilegeByName(Privileges.SE_BACKUP_NAME);
            if (this.useBackupRestorePrivelege)
                Win32Api.Security.EnablePrivilegeByName(Privileges.SE_RESTORE_NAME);

            IntPtr result;
            
            int ret = this.OpenSubKeyHandle(name, sam, out result);
            if (ret != 0) throw new Win32Exception(ret);
            
            WinAPIRegistryKey retKey = new WinAPIRegistryKey(result, sam, this.useBackupRestorePrivelege);
            int lio = name.LastIndexOf('\\');
            bool haspath = lio != -1;
            retKey.name = !haspath ? name : name.Substring(lio + 1);
            // The single-segment parent is this same instance, so closing this key also closes the
            // child's parent.
            retKey.RKParent = !haspath ? new ParentGetter(() => { return this; }) : new ParentGetter(delegate
            {
                return this.OpenSubKey(name.Substring(0, lio), sam);
            });
            retKey.SetPlatformInstance(this.TargetPlatform);
	        retKey.liteSam = this.liteSam;
            retKey.SetHive(this.Hive);
            retKey.path = string.Format(@"{0}\{1}", this.path, name);
            return retKey;
        }

        /// <summary>
        /// Builds the uppercase full path and looks up a matching profile prefix. Only when sam
        /// asks for the 64-bit view and a prefix matches does it rewrite the path. It removes
        /// \WOW6432NODE from the prefix inside the path, drops the leading hive segment, swaps to
        /// the 32-bit view and opens relative to the root key's handle. Otherwise it opens the
        /// subkey relative to this handle unchanged. Either way, myRegOpenKeyEx applies the
        /// access-denied fallback.
        /// </summary>
        private int OpenSubKeyHandle(string subkey, REGSAM sam, out IntPtr result)
        {
            result = System.IntPtr.Zero;
            string finalname=(this.Path+@"\"+subkey).ToUpper();
            string regprefixname= GetSystemProfileInfo(finalname);  
            
            if ((sam & REGSAM.KEY_WOW64_64KEY)!=0 && regprefixname!=null)
            {
                WinAPIRegistryKey tempKey = this;
                REGSAM tempSAM=sam;

                finalname = delacspa(finalname,regprefixname);                

                finalname = finalname.Substring(finalname.IndexOf(@"\")+1);

                // ^ binds tighter than |, so this is (sam ^ 64KEY) | 32KEY. The 64KEY bit is known
                // to be set here, so the XOR clears it.
                tempSAM = sam ^ REGSAM.KEY_WOW64_64KEY | REGSAM.KEY_WOW64_32KEY;

                // The root is the key whose Parent is null. Its handle belongs to the hive, which
                // the rewritten path is relative to.
                while (tempKey.Parent != null)
                    tempKey = tempKey.Parent;
                
                return this.myRegOpenKeyEx(tempKey.keyHandle,finalname,0,tempSAM,out result);
            }

            return this.myRegOpenKeyEx(keyHandle, subkey,0,sam,out result);
        }

        /// <summary>
        /// Uppercases both strings with invariant culture and replaces every occurrence of the
        /// prefix with the prefix minus \WOW6432NODE. With prefix X\WOW6432NODE, X\WOW6432NODE\Y
        /// becomes X\Y.
        /// </summary>
        private static string delacspa(string fnm,string preNM)
        {
            preNM = preNM.ToUpperInvariant();
            return fnm.ToUpperInvariant().Replace(preNM, preNM.Replace(@"\WOW6432NODE", string.Empty));
        }

        /// <summary>
        /// Returns the prefix of the first matching entry in table order, or null when no entry
        /// matches the target on this platform.
        /// </summary>
        private string GetSystemProfileInfo(string target)
        {
            string tstr=null;

            foreach (RegistryPathMapping ite in supportSystemInfo)
            {
                if (ite.CheckSystemProfileInfo(target,this.TargetPlatform))
                {
                    tstr = ite.RetriveProfilePrefixName();
                    break;
                }
            }

            return tstr;            
        }

        /// <summary>
        /// Checks whether the requested subkey exists; a subkey that can't be opened because access is denied counts as existing.
        /// </summary>
        public bool SubKeyExist(string name)
        {
            IntPtr result = IntPtr.Zero;
            bool oldUseBackupRestorePrivelege = this.useBackupRestorePrivelege;
            try
            {
                this.useBackupRestorePrivelege = false;
                int ret = this.OpenSubKeyHandle(name, this.DefaultREGSAM, out result);
                if (ret != 0 && ret != eAccessDenied && ret != eFileNotFound && ret != ePathNotFound)
                    throw new Win32Exception(ret);
                return ret == 0 || ret == eAccessDenied;
            }
            finally
            {
                this.useBackupRestorePrivelege = oldUseBackupRestorePrivelege;
                if (result != IntPtr.Zero)
                    Win32Api.Registry.RegCloseKey(result);
            }
        }

        /// <summary>
        /// Opens a new <see cref="WinAPIRegistryKey"/> that represents the requested key with the default access rights.
        /// Keys opened with this method should be closed with <see cref="Close"/>.
        /// </summary>
        /// <param name="p">Name of the subkey that should be opened</param>
        /// <returns>a new <see cref="WinAPIRegistryKey"/> for the requested key.</returns>
        public WinAPIRegistryKey OpenSubKey(string p)
        {
            return this.OpenSubKey(p, this.DefaultREGSAM);
        }

        /// <summary>
        /// the default key/data access rights for sub key
        /// </summary>
        public REGSAM DefaultREGSAM
        {
            get
            {
                return defaultREGSAM;
            }
            set
            {
                defaultREGSAM = value;
            }
        }

        public string[] GetSubKeyNames()
        {
            return GetRegEntryNames(GetSubKeysDele);
        }

        private static Exception ConstructWin32Exception()
        {
            return Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error());
        }

        /// <summary>
        /// Return the hive copy of current key
        /// </summary>
        public RegistryHive Hive
        {
            get
            {
                return this.registryHive;
            }
        }

        private void SetHive(RegistryHive hive)
        {
            this.registryHive = hive;            
        }

        /// <summary>
        /// Gives predefined hives their HKEY_ name only when name is still null or empty; other
        /// hive values leave it unchanged. Path is then reset to that name. On a 64-bit target,
        /// liteSam gains KEY_WOW64_64KEY. TargetPlatform must already be set.
        /// </summary>
        private void SetPrefixName(RegistryHive hive)
        {
            if(string.IsNullOrEmpty(this.name))
            {
                switch (hive)
                {
                    case RegistryHive.ClassesRoot:
                        this.name = "HKEY_CLASSES_ROOT";
                        break;
                    case RegistryHive.CurrentUser:
                        this.name = "HKEY_CURRENT_USER";
                        break;
                    case RegistryHive.LocalMachine:
                        this.name = "HKEY_LOCAL_MACHINE";
                        break;
                    case RegistryHive.Users:
                        this.name = "HKEY_USERS";
                        break;
                    case RegistryHive.CurrentConfig:
                        this.name = "HKEY_CURRENT_CONFIG";
                        break;
                }
            }

            this.path = this.name;
            if (this.TargetPlatform.AddressWidth == 64) this.liteSam |= REGSAM.KEY_WOW64_64KEY;//default by current opertate
            
        }

        private RegistryHive registryHive;

        /// <summary>
        /// Enables both privileges, expands environment variables in the file path (for example
        /// %SystemRoot%), and loads the hive file as subkey under this handle. It then refreshes
        /// the cached counts and name lengths so the new subkey shows up in SubKeyCount and
        /// enumeration sizing.
        /// </summary>
        public void LoadKey(string subkey, string file)
        {
            Win32Api.Security.EnablePrivilegeByName(Privileges.SE_BACKUP_NAME);
            Win32Api.Security.EnablePrivilegeByName(Privileges.SE_RESTORE_NAME);

            file = System.Environment.ExpandEnvironmentVariables(file);

            int ret = Win32Api.Registry.RegLoadKey(
                keyHandle, subkey, file);
            if (ret != 0)
                throw new Win32Exception(ret);

            this.getkeyprop();
        }

        
        /// <summary>
        /// Returns the failure as a Win32Exception instead of throwing it, and null on success. The
        /// cached counts are refreshed only after a successful unload.
        /// </summary>
        public System.ComponentModel.Win32Exception UnLoadKey(string subkey)
        {
            Win32Api.Security.EnablePrivilegeByName(Privileges.SE_BACKUP_NAME);
            Win32Api.Security.EnablePrivilegeByName(Privileges.SE_RESTORE_NAME);

            int ret = Win32Api.Registry.RegUnLoadKey(
                    keyHandle, subkey);

            //BUG 1109847 quit unload key gracefully
            if (ret != 0)
                return new Win32Exception(ret);

            this.getkeyprop();
            return null;
        }

        public string[] GetValueNames()
        {
            return GetRegEntryNames(GetValuesDele);
        }

        /// <summary>
        /// Enumerates by index from 0 until ERROR_NO_MORE_ITEMS. Each name gets a buffer one larger
        /// than the bigger cached maximum, leaving room for the terminator. For maxima 10 and 20,
        /// that is 21 characters. On ERROR_MORE_DATA, length, as the call left it, is multiplied by
        /// four and the call is repeated. Any other error goes to NetApi.ThrowIfError. Because
        /// length is reset per index, a large name only enlarges its own retry.
        /// </summary>
        private string[] GetRegEntryNames(NameEnumerator dele)
        {
            List<string> names = new List<string>();
            int retVal;

            int index = 0;
            while (true)
            {
                retVal = ERROR_MORE_DATA;
                System.Text.StringBuilder name = null;
                int length = Math.Max(this.ssnbmaxlen, this.vnmaxlen) + 1;
                while (retVal == ERROR_MORE_DATA)
                {
                    name = new System.Text.StringBuilder(length);
                    retVal = dele(this.keyHandle, index, name, ref length);
                    if (retVal == ERROR_NO_MORE_ITEMS)
                        return names.ToArray();
                    length *= 2;

                    length *= 2;
                }

                NetApi.ThrowIfError(retVal);
                names.Add(name.ToString());
                index++;
            }
        }

        /// <summary>
        /// Requests owner, group and DACL but not the SACL, so no audit privilege is involved.
        /// </summary>
        public System.Security.AccessControl.RegistrySecurity GetAccessControl()
        {
            return GetAccessControl(AccessControlSections.Access | AccessControlSections.Owner | AccessControlSections.Group);
        }

        /// <summary>
        /// Returns the descriptor as bytes rather than as a RegistrySecurity object.
        /// </summary>
        public byte[] RemotedGetAccessControl(AccessControlSections accessControlSections)
        {
            return GetAccessControl(accessControlSections).GetSecurityDescriptorBinaryForm();
        }

        /// <summary>
        /// Maps the requested sections onto SecurityInfos flags. Audit also enables the backup
        /// privilege, and the restore privilege with the flag set. The first call probes the size
        /// and is expected to fail with ERROR_INSUFFICIENT_BUFFER; any other code goes to
        /// NetApi.ThrowIfError. The second call reads the descriptor into an array of that size.
        /// </summary>
        public System.Security.AccessControl.RegistrySecurity GetAccessControl(AccessControlSections accessControlSections)
        {
            SecurityInfos si = 0;
            if ((accessControlSections & AccessControlSections.Owner) != 0) si |= SecurityInfos.Owner;
            if ((accessControlSections & AccessControlSections.Group) != 0) si |= SecurityInfos.Group;
            if ((accessControlSections & AccessControlSections.Access) != 0) si |= SecurityInfos.DiscretionaryAcl;
            if ((accessControlSections & AccessControlSections.Audit) != 0)
            {
                si |= SecurityInfos.SystemAcl;
                Win32Api.Security.EnablePrivilegeByName(Privileges.SE_BACKUP_NAME);
                if (this.useBackupRestorePrivelege) Win32Api.Security.EnablePrivilegeByName(Privileges.SE_RESTORE_NAME);
            }

            int pdwLen = 0;
            int dwErrorCode = Win32Api.Registry.RegGetKeySecurity(keyHandle, si, null, ref pdwLen);
            if (dwErrorCode != ERROR_INSUFFICIENT_BUFFER)
                NetApi.ThrowIfError(dwErrorCode);

            byte[] SDBytes = new byte[pdwLen];
            dwErrorCode = Win32Api.Registry.RegGetKeySecurity(keyHandle, si, SDBytes, ref pdwLen);
            if (dwErrorCode != 0)
                NetApi.ThrowIfError(dwErrorCode);

            RegistrySecurity regSecurity = new RegistrySecurity();
            regSecurity.SetSecurityDescriptorBinaryForm(SDBytes);
            // Rules from sections the caller did not request are purged. Purging works per
            // identity and removes all of that identity's rules of that type.
            if ((accessControlSections & AccessControlSections.Access) == 0)
            {
                foreach (RegistryAccessRule r in regSecurity.GetAccessRules(true, true, typeof(SecurityIdentifier))) regSecurity.PurgeAccessRules(r.IdentityReference);
            }
            if ((accessControlSections & AccessControlSections.Audit) == 0)
            {
                foreach (RegistryAuditRule r in regSecurity.GetAuditRules(true, true, typeof(SecurityIdentifier))) regSecurity.PurgeAuditRules(r.IdentityReference);
            }
            return regSecurity;
        }

        /// <summary>
        /// Copies only explicit access and audit rules (includeExplicit true, includeInherited
        /// false), plus owner and group when present. The input's rule protection settings are not
        /// copied, so output keeps the defaults of a new RegistrySecurity.
        /// </summary>
        public static RegistrySecurity RemoveInheritedACLs(RegistrySecurity input)
        {
            RegistrySecurity output = new RegistrySecurity();
            foreach (RegistryAccessRule rule in input.GetAccessRules(true, false, typeof(SecurityIdentifier)))
            {
                output.AddAccessRule(rule);
            }
            foreach (RegistryAuditRule rule in input.GetAuditRules(true, false, typeof(SecurityIdentifier)))
            {
                output.AddAuditRule(rule);
            }
            IdentityReference group = input.GetGroup(typeof(SecurityIdentifier));
            IdentityReference owner = input.GetOwner(typeof(SecurityIdentifier));
            if (group != null) output.SetGroup(group);
            if (owner != null) output.SetOwner(owner);
            return output;
        }

        /// <summary>
        /// Sends the descriptor's full binary form to RegSetKeySecurity. The DACL and SACL flags
        /// come from the present-control flags, and owner and group are included when they are
        /// non-null. The auto-inherit-required flags add the matching unprotected flag.
        /// </summary>
        public void SetAccessControl(System.Security.AccessControl.GenericSecurityDescriptor rawSD)
        {
            byte[] sb = new byte[rawSD.BinaryLength];
            Win32Api.Security.SecurityInfo si = (Win32Api.Security.SecurityInfo)0;
            rawSD.GetBinaryForm(sb, 0);
            if ((rawSD.ControlFlags & ControlFlags.DiscretionaryAclPresent) != 0) si |= Win32Api.Security.SecurityInfo.DiscretionaryAcl;
            if ((rawSD.ControlFlags & ControlFlags.SystemAclPresent) != 0) si |= Win32Api.Security.SecurityInfo.SystemAcl;
            if (rawSD.Group != null) si |= Win32Api.Security.SecurityInfo.Group;
            if (rawSD.Owner != null) si |= Win32Api.Security.SecurityInfo.Owner;
            if ((rawSD.ControlFlags & ControlFlags.SystemAclAutoInheritRequired) != 0) si |= Win32Api.Security.SecurityInfo.UnprotectedSystemAcl;
            if ((rawSD.ControlFlags & ControlFlags.DiscretionaryAclAutoInheritRequired) != 0) si |= Win32Api.Security.SecurityInfo.UnprotectedDiscretionaryAcl;
            NetApi.ThrowIfError(Win32Api.Registry.RegSetKeySecurity(keyHandle, si, sb));
        }

        /// <summary>
        /// Rebuilds a RegistrySecurity from the bytes. Because RegistrySecurity is a
        /// CommonObjectSecurity, the call below resolves to the SetAccessControl overload that
        /// takes one.
        /// </summary>
        public void RemotedSetAccessControl(byte[] sddlBin)
        {
            RegistrySecurity rs = new RegistrySecurity();
            rs.SetSecurityDescriptorBinaryForm(sddlBin);
            this.SetAccessControl(rs);
        }

        /// <summary>
        /// Always writes both DACL and SACL. The pointers come from GetSecurityDescriptorDacl and
        /// GetSecurityDescriptorSacl on the binary descriptor, and Zero is passed when a list is
        /// absent. Owner and group SIDs are added when present. Protection comes from
        /// AreAccessRulesProtected and AreAuditRulesProtected. SetSecurityInfo returns a code
        /// instead of setting the last error, so the code is wrapped directly.
        /// </summary>
        public void SetAccessControl(System.Security.AccessControl.CommonObjectSecurity registrySecurity)
        {
            byte[] descriptor = registrySecurity.GetSecurityDescriptorBinaryForm();
            Win32Api.Security.SecurityInfo securityInfo = (Win32Api.Security.SecurityInfo)0;
            bool aclDefaulted = false, aclPresent = false;
            bool saclDefaulted = false, saclPresent = false;
            IntPtr Dacl = IntPtr.Zero;
            IntPtr Sacl = IntPtr.Zero;

            securityInfo |= Win32Api.Security.SecurityInfo.DiscretionaryAcl;
            if (!Win32Api.Security.GetSecurityDescriptorDacl(descriptor, out aclPresent, out Dacl, out aclDefaulted))
                throw new Win32Exception(Marshal.GetLastWin32Error());

            securityInfo |= Win32Api.Security.SecurityInfo.SystemAcl;
            if (!Win32Api.Security.GetSecurityDescriptorSacl(descriptor, out saclPresent, out Sacl, out saclDefaulted))
                throw new Win32Exception(Marshal.GetLastWin32Error());

            byte[] GroupSid = null;
            byte[] OwnerSid = null;

            SecurityIdentifier GroupSec = registrySecurity.GetGroup(typeof(SecurityIdentifier)) as SecurityIdentifier;
            if (GroupSec != null)
            {
                securityInfo |= Win32Api.Security.SecurityInfo.Group;
                GroupSid = new byte[GroupSec.BinaryLength];
                GroupSec.GetBinaryForm(GroupSid, 0);
            }

            SecurityIdentifier OwnerSec = registrySecurity.GetOwner(typeof(SecurityIdentifier)) as SecurityIdentifier;
            if (OwnerSec != null)
            {
                securityInfo |= Win32Api.Security.SecurityInfo.Owner;
                OwnerSid = new byte[OwnerSec.BinaryLength];
                OwnerSec.GetBinaryForm(OwnerSid, 0);
            }

            if (registrySecurity.AreAccessRulesProtected)
                securityInfo |= Win32Api.Security.SecurityInfo.ProtectedDiscretionaryAcl;
            else
                securityInfo |= Win32Api.Security.SecurityInfo.UnprotectedDiscretionaryAcl;

            if (registrySecurity.AreAuditRulesProtected)
                securityInfo |= Win32Api.Security.SecurityInfo.ProtectedSystemAcl;
            else
                securityInfo |= Win32Api.Security.SecurityInfo.UnprotectedSystemAcl;

            int errorCode = Win32Api.Security.SetSecurityInfo(keyHandle, Win32Api.Security.SE_OBJECT_TYPE.SE_REGISTRY_KEY, securityInfo, OwnerSid, GroupSid, aclPresent ? Dacl : IntPtr.Zero, saclPresent ? Sacl : IntPtr.Zero);

            if (errorCode != 0)
                throw new Win32Exception(errorCode);
        }

        /// <summary>
        /// Closes this registry key.
        /// </summary>
        public void Close()
        {
            if (keyHandle != IntPtr.Zero)
            {
                Win32Api.Registry.RegCloseKey(keyHandle);
            }
            keyHandle = IntPtr.Zero;
        }

        /// <summary>
        /// Destructs the registry key object.  Will clean up system handles if nothing else has.
        /// </summary>
        ~WinAPIRegistryKey()
        {
            // A finalizer must not throw: on a host without advapi32 (Mono off Windows) the close
            // fails, and the exception would end the process from the finalizer thread.
            try
            {
                Close();
            }
            catch (DllNotFoundException)
            {
            }
        }

        /// <summary>
        /// Creates a subkey with the requested name.
        /// </summary>
        /// <param name="subkey">The name of the key to create</param>
        /// <returns>The requested key</returns>
        public WinAPIRegistryKey CreateSubKey(string subkey)
        {
            IntPtr result;
            NetApi.ThrowIfError(Win32Api.Registry.RegCreateKey(keyHandle, subkey, out result));
            Win32Api.Registry.RegCloseKey(result);

            return OpenSubKey(subkey);
        }

        public WinAPIRegistryKey CreateSubKey(string subkey, REGSAM regSam)
        {
            return CreateSubKey(subkey, regSam, null);
        }

        /// <summary>
        /// Enables the backup privilege and, when security is given, passes its binary descriptor
        /// as the new key's security attributes with a non-inheritable handle. The key is created
        /// non-volatile and the creation handle closed. It is reopened with regSam through
        /// OpenSubKey. Whether the key was new or existing is ignored.
        /// </summary>
        private WinAPIRegistryKey CreateSubKey(string subkey, REGSAM regSam, RegistrySecurity security)
        {
            Win32Api.Security.EnablePrivilegeByName(Privileges.SE_BACKUP_NAME);
            IntPtr result;
            RegResult disp;
            Win32Api.Security.SecurityAttributes sa =
                security == null ? null : new Win32Api.Security.SecurityAttributes
                {
                    nLength = security.GetSecurityDescriptorBinaryForm().Length,
                    lpSecurityDescriptor = security.GetSecurityDescriptorBinaryForm(),
                    bInheritHandle = false
                };
            NetApi.ThrowIfError(Win32Api.Registry.RegCreateKeyEx(keyHandle, subkey, 0, null,
                                                         (int)RegOption.NonVolatile, regSam, sa, out result,
                                                         out disp));

            Win32Api.Registry.RegCloseKey(result);

            return OpenSubKey(subkey, regSam);
        }

        /// <summary>
        /// Deletes the requested subkey
        /// </summary>
        /// <param name="subkey">The name of the key to delete</param>
        public void DeleteSubKey(string subkey)
        {
            // RegDeleteKeyEx takes defaultREGSAM as samDesired, which selects the 32- or 64-bit
            // view. It fails for a key that still has subkeys; DeleteSubKeyTree handles that case.
            NetApi.ThrowIfError(Win32Api.Registry.RegDeleteKeyEx(keyHandle, subkey, defaultREGSAM,0));
        }

        public void DeleteSubKey(string subkey, bool throwOnMissingSubKey)
        {
            int ret = Win32Api.Registry.RegDeleteKeyEx(keyHandle, subkey, defaultREGSAM,0);
            // Only "file not found" is suppressed when throwOnMissingSubKey is false. Every other
            // code, 0 included, goes to NetApi.ThrowIfError.
            if (ret != eFileNotFound || throwOnMissingSubKey)
                NetApi.ThrowIfError(ret);
        }

        /// <summary>
        /// Deletes the requested subkey, recursively.
        /// </summary>
        /// <param name="subkey">The name of the key to delete</param>
        public void DeleteSubKeyTree(string subkey)
        {
            // Depth-first: each child is cleared from the opened subkey's own object, which is
            // disposed before the subkey itself is deleted. For A with children B and C, B's and
            // C's subtrees go first, then A.
            using (WinAPIRegistryKey sk = OpenSubKey(subkey))
            {
                string[] subkeys = sk.GetSubKeyNames();
                foreach (string sub in subkeys)
                    sk.DeleteSubKeyTree(sub);
            }

            DeleteSubKey(subkey);
        }

        /// <summary>
        /// Deletes an entry from this registry key.
        /// </summary>
        /// <param name="name">The name of the registry entry to delete</param>
        public void DeleteValue(string name)
        {
            NetApi.ThrowIfError(Win32Api.Registry.RegDeleteValue(keyHandle, name));
        }

        public void DeleteValue(string name, bool throwOnMissingValue)
        {
            int ret = Win32Api.Registry.RegDeleteValue(keyHandle, name);
            // Only "file not found" is suppressed when throwOnMissingValue is false; other codes
            // go to NetApi.ThrowIfError.
            if (ret != eFileNotFound || throwOnMissingValue)
                NetApi.ThrowIfError(ret);
        }

        /// <summary>
        /// Flushes any changes in this key to disk.
        /// </summary>
        public void Flush()
        {
            NetApi.ThrowIfError(Win32Api.Registry.RegFlushKey(keyHandle));
        }

        /// <summary>
        /// Set's the value of this registry key (dword, string or binary data only.
        /// </summary>
        /// <param name="name">the name of the registry entry to set</param>
        /// <param name="value">the value to give the registry entry</param>
        public void SetValue(string name, object value)
        {
            RegistryValueKind valuetype = RegistryValueKind.Unknown;
            IntPtr toWrite = IntPtr.Zero;
            int length = 0;

            if (value is string || value is StringBuilder)
            {
                valuetype = RegistryValueKind.String;

                toWrite = Marshal.StringToHGlobalUni(value.ToString());
                length = System.Text.Encoding.Unicode.GetByteCount(value.ToString()) + Encoding.Unicode.GetByteCount("\0");

                try
                {
                    NetApi.ThrowIfError(Win32Api.Registry.RegSetValueEx(keyHandle, name, 0, valuetype, toWrite, length));
                }
                catch
                {
                    throw;
                }
                finally
                {
                    Marshal.FreeHGlobal(toWrite);
                }
            }
            else
            {
                if ((value is Int32) || (value is Int16) || (value is UInt32) || (value is UInt16) || (value is Byte) || (value is Char))
                {
                    valuetype = RegistryValueKind.DWord;
                    // Signed types are widened with sign extension. Unsigned types go through
                    // UInt32 and are then cast to Int32, so the result is a boxed Int32 of 4
                    // bytes.
                    value = ((value is Int32) || (value is Int16)) ? Convert.ToInt32(value) : (Int32)Convert.ToUInt32(value);
                }
                if ((value is Int64) || (value is UInt64))
                {
                    valuetype = RegistryValueKind.QWord;
                }

                if (value is byte[])
                {
                    valuetype = RegistryValueKind.Binary;
                    length = (value as byte[]).Length;
                }
                else
                {
                    length = Marshal.SizeOf(value);
                }

                // Pins the boxed value or array so its address stays fixed during RegSetValueEx.
                // The handle is freed in finally.
                GCHandle gch = GCHandle.Alloc(value, GCHandleType.Pinned);
                toWrite = gch.AddrOfPinnedObject();
                try
                {
                    NetApi.ThrowIfError(Win32Api.Registry.RegSetValueEx(keyHandle, name, 0, valuetype, toWrite, length));
                }
                catch
                {
                    throw;
                }
                finally
                {
                    gch.Free();
                }
            }
        }

        /// <summary>
        /// Set's the value of this registry key, with the given name and kind.
        /// </summary>
        /// <param name="name">the name of the registry entry to set</param>
        /// <param name="value">the data to store in the registry entry</param>
        /// <param name="valueKind">the kind of registry entry to be created</param>
        /// <exception cref="InvalidDataException">thrown if valueKind is not supported</exception>
        public void SetValue(string name, object value, RegistryValueKind valueKind)
        {
            IntPtr lpData = IntPtr.Zero;
            int cbData = 0;
            GCHandle gch = default(GCHandle);

            try
            {
                switch (valueKind)
                {
                    case RegistryValueKind.Binary:
                        gch = GCHandle.Alloc(value, GCHandleType.Pinned);
                        cbData = (value as byte[]).Length;
                        break;

                    case RegistryValueKind.DWord:
                        gch = GCHandle.Alloc(Convert.ToInt32(value), GCHandleType.Pinned);
                        cbData = 4;
                        break;

                    case RegistryValueKind.QWord:
                        gch = GCHandle.Alloc(Convert.ToInt64(value), GCHandleType.Pinned);
                        cbData = 8;
                        break;

                    case RegistryValueKind.String:
                    case RegistryValueKind.ExpandString:
                    case RegistryValueKind.MultiString:
                        gch = GCHandle.Alloc(Encoding.Unicode.GetBytes(value is string[] ? string.Join("\0", (string[])value) + "\0\0" : value.ToString()), GCHandleType.Pinned);
                        cbData = (gch.Target as Array).Length;
                        break;

                    default:
                        throw new InvalidDataException();
                }

                lpData = gch.AddrOfPinnedObject();
                NetApi.ThrowIfError(Win32Api.Registry.RegSetValueEx(keyHandle, name, 0, valueKind, lpData, cbData));
            }
            catch
            {
                throw;
            }
            finally
            {
                // The handle is freed only if allocated, which also covers the
                // InvalidDataException path where nothing was pinned.
                if (gch.IsAllocated)
                    gch.Free();
            }
        }

        /// <summary>
        /// Closes this registry key.
        /// </summary>
        public virtual void Dispose()
        {
            Close();
            // After an explicit close the finalizer has nothing left to do, so it is suppressed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Requests only the subkey name; the reserved, class, class-length and last-write-time
        /// arguments are passed as Zero.
        /// </summary>
        private static int RegEnumKeyEx(IntPtr regHandle, int index, StringBuilder nameBuf, ref int nmaxlen)
        {
            return Win32Api.Registry.RegEnumKeyEx(regHandle, index, nameBuf, ref nmaxlen, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// Requests only the value name; the reserved, type, data and data-size arguments are
        /// passed as Zero.
        /// </summary>
        private static int RegEnumValue(IntPtr regHandle, int index, StringBuilder nameBuf, ref int nmaxlen)
        {
            return Win32Api.Registry.RegEnumValue(regHandle, index, nameBuf, ref nmaxlen, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
        }
    }

}
