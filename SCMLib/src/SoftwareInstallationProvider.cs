/*
 * Collects installed software from the registry of a local or remote server and yields one record
 * per product, listing the users it is installed for. Init loads the NTUSER.DAT of each profile
 * whose hive is not under HKEY_USERS and notes it in LoadedKeys. GetData then reads HKLM and every
 * non-built-in user hive, and Dispose unloads what Init loaded, so Init must come before GetData.
 * Machine-wide products get their users from per-user Installer UserData keys, and a product found
 * in several hives becomes one record.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using SCMLib.DataCollecting;
using SCMLib.ServerAnalysis;
using SCMLib.Properties;

sealed class SoftwareInstallationProvider : RemoteRegistryCollectorProvider
{
    readonly IIdentityTranslator IdentityTranslator;
    /// <summary>
    /// Keys are the SIDs of hives loaded by Init and the values are unused; Dispose unloads each
    /// key.
    /// </summary>
    Dictionary<string, object> LoadedKeys = new Dictionary<string,object>();

    public SoftwareInstallationProvider(ServerData _serverData, ErrorHandler errorHandler, IOmitStore omitStore, WMISnapShot.SnapshotOptions opts)
        : base(_serverData, errorHandler, omitStore)
    {
        this.useBackupPrivilege = false;
        this.IdentityTranslator = opts.IdentityTranslator;
        this.isLocal = opts.IsLocal;
    }

    #region Implementation of InfoKindProvider
    /// <summary>
    /// Index 0 labels errors and omissions for product keys, and index 1 labels them for uninstall
    /// entries; GetData and both error handlers rely on this order.
    /// </summary>
    public override string[] WMIClassList
    {
        get 
        {
            return new string[] {
                @"Win32_InstalledSoftwareInfo",
                @"Win32_SoftwareContentInfo"
            };
        }
    }

    public override string NameSpace
    {
        get 
        {
            return @"\root\directory\SoftwareInventory";
        }
    }

    public override IEnumerable<RecordBuilder> GetData()
    {
        foreach (string WMIClass in WMIClassList)
        {
            // If either class is omitted, one failed record for WMIClassList[0] is yielded and
            // nothing is read from the registry.
            if (IsObjMatchToOmit(WMIClass)) 
            {
                RecordBuilder omittedItemRecord = new RecordBuilder(serverData.ServerName, NameSpace, WMIClassList[0]);
                omittedItemRecord.IsFailed = true;
                yield return omittedItemRecord;
                yield break;
            }
        }

        LinkedList<RegistryKeyInfo> products = GetInstalledSoftwares();
        LinkedList<RegistryKeyInfo> institutionDescriptions = new LinkedList<RegistryKeyInfo>();
        // LinkedList.Find uses the default equality of RegistryKeyInfo, so the first description
        // of a product is kept and later duplicates only add users it lacks. A product found in
        // HKLM for the all-users label and in a user hive for "DOM\ann" ends up as one record
        // listing both.
        foreach (RegistryKeyInfo primaryDescription in products)
        {
            LinkedListNode<RegistryKeyInfo> existedEntry = institutionDescriptions.Find(primaryDescription);
            if (existedEntry == null) { institutionDescriptions.AddLast(primaryDescription); continue; }
            foreach (string usr in primaryDescription.GetEntries())
            {
                if (existedEntry != null && !existedEntry.Value.GetEntries().Contains(usr))
                    existedEntry.Value.GetEntries().Add(usr);
                else if (existedEntry == null)
                    institutionDescriptions.AddLast(primaryDescription);
            }
        }

        foreach (RegistryKeyInfo primaryDescription in institutionDescriptions)
        {
            // Each merged entry becomes a record by way of Win32_Class, and IsFailed marks records
            // that match the omit store.
            RecordBuilder description = (RecordBuilder)(Win32_Class)primaryDescription;
            description.IsFailed = IsObjMatchToOmit(description);
            yield return description;
        }
    }
    #endregion

    /// <summary>
    /// Swaps the two hex digits of every byte of the GUID's byte form and returns the bytes as hex
    /// without dashes. ToByteArray stores the first three fields little-endian, so a GUID beginning
    /// 12345678- gives bytes 78 56 34 12. These swap to 87 65 43 21, and the text begins
    /// "87654321".
    /// </summary>
    static string VersopSidAndHash2RelPath(Guid sid)
    {
        Byte[] b = sid.ToByteArray();
        b = Array.ConvertAll<byte, byte>(b, delegate(byte x) { return (byte)((byte)(x << 4) | (byte)(x >> 4)); });
        return BitConverter.ToString(b).Replace("-", string.Empty);
        
    }

    /// <summary>
    /// Returns the users a product is installed for. A profile counts when its Installer\UserData
    /// holds a subkey named from the product GUID whose four compared values match the machine-wide
    /// product key. The result is empty when that key is missing, has an empty ProductVersion, or
    /// has a name that is not a GUID.
    /// </summary>
    string[] QueryVersionSid(string ProductKey)
    { 
        Guid guid;
        List<string> users;

        string[] users2uninstall = new string[] { "InstallationDate", "Language", "PackageCode", "ProductVersion" };
        // The Classes\Installer\Products key is preferred; the UserData key is used only when the
        // first is missing, and null results when neither exists.
        using (WinAPIRegistryKey hiveRoot = HKLM.SubKeyExist(string.Format((string)@"SOFTWARE\Classes\Installer\Products\{0}", (object)ProductKey)) ? 
            HKLM.OpenSubKey(string.Format((string)@"SOFTWARE\Classes\Installer\Products\{0}", (object)ProductKey), HKLM.liteSam) :
            (
                HKLM.SubKeyExist(string.Format((string)@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\{0}", (object)ProductKey)) ?
                HKLM.OpenSubKey(string.Format((string)@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\{0}", (object)ProductKey), HKLM.liteSam) :
                null
            ))
        {
            if (hiveRoot == null) { return new string[0] { }; }
            if (hiveRoot.ValueExists("ProductVersion") && hiveRoot.GetValue("ProductVersion").ToString() != "") 
            { 
                // Guid accepts 32 hex digits without dashes among its formats; a key name it can't
                // parse yields no users.
                try { guid = new Guid(ProductKey); }
                catch { return new string[0] ;}

                users = new List<string>();
                using (WinAPIRegistryKey hive = HKLM.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList", HKLM.liteSam))
                {
                    foreach (string accountSid in hive.GetSubKeyNames())
                    {
                        string profileKeyPath = string.Format((string)@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList\{0}", (object)accountSid);
                        WinAPIRegistryKey productKeyHive = null;
                        try
                        {
                            try
                            {
                                using (WinAPIRegistryKey copyHive = HKLM.OpenSubKey(profileKeyPath, HKLM.liteSam)) 
                                {
                                    // Profiles without an Installer subkey are skipped; continue
                                    // leaves through the using and the outer finally, so no key
                                    // stays open.
                                    if (copyHive.SubKeyCount == 0 || !copyHive.SubKeyExist("Installer")) { continue; }
                                }
                                productKeyHive = HKLM.OpenSubKey(string.Format(@"{0}\Installer\UserData", profileKeyPath), HKLM.liteSam);
                            }
                            catch (Exception e)
                            {
                                HandleSubkeyReadProblem(e, profileKeyPath);
                                continue;
                            }

                            // keyString is the product GUID in the nibble-swapped form that
                            // VersopSidAndHash2RelPath produces.
                            string keyString = VersopSidAndHash2RelPath(guid);
                            try
                            {
                                if (!productKeyHive.SubKeyExist(keyString)) { continue; }
                                using (WinAPIRegistryKey matchhive = productKeyHive.OpenSubKey(keyString, HKLM.liteSam))
                                {
                                    // Keys that RegistryKeyInfo.IsIncludedKey accepts are skipped
                                    // rather than counted.
                                    if (RegistryKeyInfo.IsIncludedKey(matchhive)) { continue; }
                                    // A match on InstallationDate, Language, PackageCode and
                                    // ProductVersion credits the profile; the LocalSystem SID
                                    // S-1-5-18 is reported as the all-users label instead of an
                                    // account name.
                                    if (matchhive.ValuesEquals(hiveRoot, users2uninstall))
                                        users.Add(new SecurityIdentifier(accountSid) == new SecurityIdentifier(@"S-1-5-18") ? Resources.strAllUsers : WindowsAccountApi.FormatAccountNameFromSidString(serverData.ServerName, accountSid));
                                }
                            }
                            catch (Exception e)
                            {
                                // A read error in one profile is reported, and only that profile
                                // is skipped.
                                HandleSubkeyReadProblem(e, string.Format((string)@"{0}\{1}", (object)productKeyHive.Path, (object)keyString));
                                continue;
                            }
                        }
                        finally
                        {
                            if (productKeyHive != null) productKeyHive.Dispose();
                        }
                    }
                    return users.ToArray();
                }
            } 
        }
        
        return new string[0];
    }

    /// <summary>
    /// Builds the message from the exception text and key path and passes it to errorHandler with a
    /// record for WMIClassList[0]; it is traced only when the handler returns true.
    /// </summary>
    void HandleSubkeyReadProblem(Exception e, string key)
    {
        string errorMessage = string.Format(Resources.SoftwareInstallationRemovalProviderError, e.Message, key);
        if (errorHandler(errorMessage, GetVaildErrorCodeFromException(e), 
            new RecordBuilder(serverData.ServerName, NameSpace, WMIClassList[0]), ToString()))
        {
            System.Diagnostics.Trace.TraceError(@"SCM_CollecEng: SoftwareInstallationProvider: {0}: {1} : {2}", System.Environment.NewLine, errorMessage, e);
        }
    }

    #region private methods
        /// <summary>
        /// Builds the product descriptions from HKLM and then each user hive, and sets each
        /// description's entries to the users it applies to.
        /// </summary>
        LinkedList<RegistryKeyInfo> GetInstalledSoftwares()
        {
            LinkedList<WinAPIRegistryKey> hives = new LinkedList<WinAPIRegistryKey>();

            hives.AddLast(HKLM);

            // Hives of these built-in accounts are left out, compared without regard to case, and
            // so are hive names ending in _Classes.
            string[] builtinUsers = new string[] { ".DEFAULT", "S-1-5-18", "S-1-5-19", "S-1-5-20" };
            foreach (string subkeyname in Users.GetSubKeyNames())
            {
                if (Array.Exists(builtinUsers, delegate(string s) { return String.Compare(s, subkeyname, true) == 0; })) continue;
                if(subkeyname.ToUpper().EndsWith("_CLASSES")) continue;
                try
                {
                    // A hive that can't be opened is reported and left out, and the other hives
                    // are still read.
                    hives.AddLast(Users.OpenSubKey(subkeyname, HKLM.liteSam));
                }
                catch (Exception ex)
                {
                    HandleSubkeyReadProblem(ex, string.Format("{0}\\{1}", Users.Path, subkeyname));
                }
            }
        

            LinkedList<RegistryKeyInfo> results = new LinkedList<RegistryKeyInfo>();

            foreach (WinAPIRegistryKey hive in hives)
            {
                string UserName;
                try
                {
                    // If the hive name can't be turned into an account name, the whole hive is
                    // skipped.
                    UserName = String.Compare(hive.Name, "S-1-5-18", true) == 0 ? Resources.strAllUsers : WindowsAccountApi.FormatAccountNameFromSidString(serverData.ServerName, hive.Name);
                } 
                catch {
                    continue;
                }

                foreach (RegistryKeyInfo primaryDescription in QueryKeys(hive))
                {
                    // For the hive whose name maps to the all-users label, users come from
                    // QueryVersionSid: with no matching profile, that single label stays;
                    // otherwise the profiles' names replace it. If the lookup throws, the entries
                    // stay as QueryKeys gave them and the error is only traced.
                    if (UserName == Resources.strAllUsers)
                    {
                        try
                        {
                            string[] users = QueryVersionSid(primaryDescription.GetName());
                            if ((users.Length) == 0)
                            {
                                primaryDescription.GetEntries().Clear();
                                primaryDescription.GetEntries().Add(UserName);
                            }
                            else
                            {
                                primaryDescription.GetEntries().Clear();
                                foreach (string user in users)
                                    primaryDescription.GetEntries().Add(user);
                            }

                        }
                        catch (Exception e)
                        {
                            string errorMessage = String.Format(Resources.findUsersForProductFailed, 
                                primaryDescription.GetLabel(), serverData.ServerName, e.Message);
                            System.Diagnostics.Trace.TraceError(@"SCM_CollecEng: SoftwareInstallationProvider: {0}: {1} : {2}", System.Environment.NewLine, errorMessage, e);
                        }
                    }
                    else {
                        // Products from a user's own hive list just that user.
                        primaryDescription.GetEntries().Clear();
                        primaryDescription.GetEntries().Add(UserName);
                    }
                    results.AddLast(primaryDescription);
                }
            }

            // Disposes the hives opened here; HKLM is shared with the rest of the provider and is
            // not disposed.
            foreach (WinAPIRegistryKey hive in hives)
            {
                if (hive != null && !object.ReferenceEquals(hive, HKLM)) hive.Dispose();
            }

            return results;
        }

        /// <summary>
        /// Lazily yields product keys first, then uninstall entries, each with an error handler
        /// that tags failures with the matching WMI class name.
        /// </summary>
        IEnumerable<RegistryKeyInfo> QueryKeys(WinAPIRegistryKey hive)
        {
            foreach (RegistryKeyInfo description in ProductKeyFinder.EnumerateProducts(hive, new ErrorHandlerWithPredefinedProvider(HandlePirimaryRegAccessError), serverData))
                yield return description;

            foreach (RegistryKeyInfo description in UninstallEntry.EnumerateUninstallEntries(hive, new ErrorHandlerWithPredefinedProvider(HandleSecondaryRegAccessError), serverData))
                yield return description;
        }

        /// <summary>
        /// Returns errorHandler's result, which the enumerators receive through their handler
        /// delegates.
        /// </summary>
        bool HandleRegAccessError(String errorMessage, int errorCode, string className)
        {
            return errorHandler(errorMessage, errorCode, new RecordBuilder(serverData.ServerName, NameSpace, className), ToString());
        }

        bool HandlePirimaryRegAccessError(String errorMessage, int errorCode)
        {
            return HandleRegAccessError(errorMessage, errorCode, WMIClassList[0]);
        }

        bool HandleSecondaryRegAccessError(String errorMessage, int errorCode)
        {
            return HandleRegAccessError(errorMessage, errorCode, WMIClassList[1]);
        }

        #endregion

        /// <summary>
        /// This name is passed to errorHandler as the source and appears in error reports.
        /// </summary>
        public override string ToString()
        {
            return @"SCMLib.DataCollecting.SoftwareInstallationRemovalProvider";
        }

        /// <summary>
        /// Unloads every hive Init loaded, only when disposing, before the base class releases its
        /// own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (String hiveKey in LoadedKeys.Keys)
                    Users.UnLoadKey(hiveKey);
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// base.Init runs first, because the lines after it use HKLM and Users. KEY_WOW64_64KEY is
        /// added to both default access masks so a 32-bit process reads the 64-bit registry view.
        /// </summary>
        public override void Init()
        {
            base.Init();
            HKLM.DefaultREGSAM |= REGSAM.KEY_WOW64_64KEY; Users.DefaultREGSAM |= REGSAM.KEY_WOW64_64KEY;
            using (WinAPIRegistryKey hiveroot = HKLM.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion\ProfileList", HKLM.liteSam))
            {
                String homepath = String.Empty;
                foreach (String usrSID in hiveroot.GetSubKeyNames())
                {
                    // Only profiles whose hive isn't already under HKEY_USERS are loaded.
                    if (!Users.SubKeyExist(usrSID))
                    {
                        try
                        {
                            using (WinAPIRegistryKey profileKey = hiveroot.OpenSubKey(usrSID, REGSAM.KEY_EXECUTE))
                                homepath = System.IO.Path.Combine(profileKey.GetValue("ProfileImagePath").ToString(), "NTUSER.DAT");
                            // For a remote server, the local path becomes an administrative share
                            // path: C:\Users\ann\NTUSER.DAT on SRV becomes
                            // \\SRV\C$\Users\ann\NTUSER.DAT.
                            if (!IsServerLocalhost) homepath = String.Format(@"\\{0}\{1}", serverData.ServerName, homepath.Replace(':', '$'));
                            // Profiles without an NTUSER.DAT file are skipped without a report.
                            if (!System.IO.File.Exists(homepath)) continue;
                            Users.LoadKey(usrSID, homepath);
                            // The SID is recorded only after LoadKey returns, so Dispose unloads
                            // just the hives that were actually loaded.
                            LoadedKeys.Add(usrSID, null);
                        }
                        catch (Exception e)
                        {
                            string sourceName = usrSID;
                            // The account name makes the message readable; if translation fails,
                            // the SID is kept.
                            try { sourceName = IdentityTranslator.Sid2Name(new SecurityIdentifier(usrSID)); }
                            catch { }
                            string errorMessage = string.Format(Resources.RegistryHiveLoadFail, sourceName, serverData.ServerName, e.Message);
                            // Tracing happens only when the handler returns true, and loading the
                            // remaining profiles continues either way.
                            if (errorHandler(errorMessage, GetVaildErrorCodeFromException(e), new RecordBuilder(serverData.ServerName, NameSpace, WMIClassList[0]), ToString()))
                            {
                                System.Diagnostics.Trace.TraceError(@"SCM_CollecEng: SoftwareInstallationRemovalProvider: {0}{1}{0}{2}{0} userSID {3}, hivepath {4}", System.Environment.NewLine, errorMessage, e, usrSID, homepath);
                            }
                        }
                    }
                }
            }
        }
}
