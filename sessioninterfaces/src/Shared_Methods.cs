/*
 * Static helpers that turn a session provider enum value into codes, abbreviations, executable,
 * library and task names. They combine these with the common application data folder into paths
 * for configuration, subscriptions and session storage. Most mappings start from GetProviderAbv or
 * GetProviderProductCode, and the path builders nest on GetConfigurationStoragePath. Other helpers
 * build license notice text and a LinkLabel over it, read and write the machine Uninstall registry
 * keys, copy database settings, move folder trees, stop a provider's process and strip HTML tags.
 * No instance state exists; the shared static fields are ChangesFolder and TABchar, and nothing
 * needs calling in any particular order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace sessioninterfaces
{
    #region Shared path and configuration settings
    /// <summary>
    /// Stateless helper class; every member is static, so the mutable static fields below are
    /// shared by all callers in the process.
    /// </summary>
    public class Shared_Methods
    {
        /// <summary>
        /// Subfolder appended by GetConsoleDefaultRepositaryPath; it is public and writable, so
        /// reassigning it changes that path for every later caller.
        /// </summary>
        public static string ChangesFolder = @"Sessions";
        /// <summary>
        /// Shared token used both as the field separator in ConstructFileName and as the
        /// replacement for "%" in encoded managed-object names; changing it stops
        /// ConvertEncodedManObjNameToNormal from decoding names encoded with the old token.
        /// </summary>
        private static string TABchar = @"characterssubstituted";
        /// <summary>
        /// Formats the resource name pattern with the application name from GetProviderApplication
        /// and appends ".exe"; for espFSCR the pattern receives "FSCR".
        /// </summary>
        public static string GetSyncronizationModuleName(eSessionProvider prov_enum)
        {
            string moduleName = Help_Utils.Resource1.Sync_Module_Name_Pattern;
            return string.Format(moduleName, GetProviderApplication(prov_enum)) + ".exe";
        }

        /// <summary>
        /// Removes every "esp" occurrence from the enum member name, not only the prefix, so
        /// espSQLCR gives "SQLCR" and espEventManager gives "EventManager".
        /// </summary>
        public static string GetProviderAbv(eSessionProvider prov)
        {
            return prov.ToString().Replace("esp", string.Empty).Trim();
        }
            
        #region tools 

        /// <summary>
        /// Uses current-culture short date and short time formats, so the result differs between
        /// regional settings.
        /// </summary>
        public static string GetDateTimeStringRegional(DateTime dt)
        {
            return dt.Date.ToShortDateString() + " " + dt.ToShortTimeString();
        }

        /// <summary>
        /// Forces a full collection and then blocks the calling thread until pending finalizers
        /// have run.
        /// </summary>
        public static void Perform_GC()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// With a domain, returns the user name, a backslash and the lowercased domain, e.g. name
        /// and CORP give "name\corp"; without a domain, returns "administrator".
        /// </summary>
        public static string GetAdminDefaultMail()
        {
            string userName = string.Empty;
            string userDomain = string.Empty;
            GetUserAndDomainName(out userName, out userDomain);
            if (!string.IsNullOrEmpty(userDomain))
            {
                userDomain = userDomain.ToLower();
                userName = userName + "\\" + userDomain;
            }
            else
                userName = "administrator";

            return userName;
        }

        /// <summary>
        /// Puts the lowercased domain first through Path.Combine, e.g. CORP and name give
        /// "corp\name", the reverse of GetAdminDefaultMail; without a domain, returns "_".
        /// </summary>
        public static string GetUserAndDomainSlashed()
        {
            string userName = string.Empty;
            string userDomain = string.Empty;
            GetUserAndDomainName(out userName, out userDomain);

            if (!string.IsNullOrEmpty(userDomain))
            {
                userDomain = userDomain.ToLower();
                userName = System.IO.Path.Combine(userDomain, userName);
            }
            else
                userName = "_";

            return userName;
        }

        /// <summary>
        /// USERDOMAIN may be missing, in which case userDomain is null and callers take their
        /// no-domain branch.
        /// </summary>
        private static void GetUserAndDomainName(out string userName, out string userDomain)
        {
            userDomain = Environment.GetEnvironmentVariable(@"USERDOMAIN");
            userName = Environment.UserName;
        }

        /// <summary>
        /// DateTime.Parse reads the literal with the invariant culture, so the month field is the
        /// same under all regional settings.
        /// </summary>
        public static DateTime GetMinimalSessionGenerationDateTime()
        {
            return DateTime.Parse(@"06/11/2007 15:00:00", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Builds the license notice text for a license type. Canceled returns the disabled text at
        /// once; UnLicensed uses the not-licensed text; every other type uses the contact text,
        /// which OldGeneration replaces with the library's old-generation text. The chosen text is
        /// then wrapped in the compare-link pattern together with both link captions, except for
        /// OldGeneration, which is returned unwrapped and so lacks those captions.
        /// </summary>
        public static string GetUnlicensedString(LicenseType l_t, eSessionProvider prov_enum)
        {
            string l = Help_Utils.Resource1.License_Not_Licensed;

            // Uses the two-argument overload, so GPO and event auditing get their own codes
            // instead of "AD".
            string p = GetProviderProductCode(prov_enum, true);
            string l_type = string.Empty;
            // Types other than Commercial and Free leave l_type empty in the contact text.
            if (l_t == LicenseType.Commercial)
                l_type = Help_Utils.Resource1.License_Commercial;
            else if (l_t == LicenseType.Free)
                l_type = Help_Utils.Resource1.License_Trial;

            string r = string.Format(Help_Utils.Resource1.License_Contact_Change, l_type, p, Help_Utils.Resource1.WebSite_URL);

            if (l_t == LicenseType.OldGeneration)
                r = EllaVanLib.LicenseHelper.GetOldLicenseGenerationText(false, GetProviderApplication(prov_enum));

            string m = string.Empty;
            if (l_t == LicenseType.UnLicensed)
                m = l;
            else if (l_t == LicenseType.Canceled)
                return Help_Utils.Resource1.License_Disabled;
            else
                m = r;

            // The link captions are put into the text here so that GetLinkLabel can later find
            // them with IndexOf.
            string t = string.Format(Help_Utils.Resource1.License_Compare_Link_Pattern, m, Help_Utils.Resource1.License_Compare_Link_Text, Help_Utils.Resource1.LicenseEntering_Link_Text);
            if (l_t == LicenseType.OldGeneration)
                t = m;
            return t;
        }

        /// <summary>
        /// Open mode never creates the folder, so the returned path may not exist.
        /// </summary>
        public static string GetConfigurationStoragePath()
        {
            return GetConfigurationStoragePath(DirectoryMode.Open);
        }

        public static string GetConfigurationStoragePath(DirectoryMode mode)
        {
            // The base folder is the vendor folder under CommonApplicationData.
            string result = GetCommonDataDir();
            if (!System.IO.Directory.Exists(result))
                if (mode == DirectoryMode.OpenOrCreate)
                    System.IO.Directory.CreateDirectory(result);
            return result;
        }

        private static string GetCommonDataDir()
        {
            string result =
                System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"EllaVan");
            return result;
        }

        /// <summary>
        /// Same as the two-argument overload with "Sessions" as the subfolder.
        /// </summary>
        public static string GetDefaultDataFolder(eSessionProvider prov)
        {
            return GetDefaultDataFolder(prov, @"Sessions");
        }

        /// <summary>
        /// Returns CommonApplicationData, vendor folder, AD-distinguished product code, subFolder,
        /// without creating anything; a provider with no product code makes the code null, and
        /// Path.Combine then throws ArgumentNullException.
        /// </summary>
        public static string GetDefaultDataFolder(eSessionProvider prov, string subFolder)
        {
            return
                System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"EllaVan"), GetProviderProductCode(prov, true)), subFolder);
        }

        public static string GetConfigurationStoragePath(string childFolder)
        {
            return GetConfigurationStoragePath(childFolder, DirectoryMode.Open);
        }

        /// <summary>
        /// The base path is fetched in Open mode, but Directory.CreateDirectory also creates any
        /// missing parents, so OpenOrCreate still yields the full chain.
        /// </summary>
        public static string GetConfigurationStoragePath(string childFolder, DirectoryMode mode)
        {
            string path = GetConfigurationStoragePath();

            path = System.IO.Path.Combine(path, childFolder);
            if (mode == DirectoryMode.OpenOrCreate)
            {
                if (!System.IO.Directory.Exists(path))
                    System.IO.Directory.CreateDirectory(path);
            }
            return path;
        }

        /// <summary>
        /// Enterprise gets an empty label with no text or links. For other types the label text
        /// comes from GetUnlicensedString, and each known caption found in it becomes a named link
        /// spanning the first occurrence only; a missing caption, as in the unwrapped OldGeneration
        /// text, simply adds no link.
        /// </summary>
        public static LinkLabel GetLinkLabel(LicenseType l_t, eSessionProvider prov_enum)
        {
            LinkLabel l_l = new LinkLabel();

            // Clearing first leaves only the named links added below, removing the default link
            // that spans the whole text.
            l_l.Links.Clear();
            if (l_t == LicenseType.Enterprise)
            {
                return l_l;
            }

            l_l.Text = GetUnlicensedString(l_t, prov_enum);
            //Comparison Chart 
            int idx = l_l.Text.IndexOf(Help_Utils.Resource1.License_Compare_Link_Text);
            if (idx > -1)
            {
                LinkLabel.Link ll = new LinkLabel.Link(idx, Help_Utils.Resource1.License_Compare_Link_Text.Length);
                ll.Name = "ComparisonLink";
                l_l.Links.Add(ll);
            }


            //How to buy link
            idx = -1;
            idx = l_l.Text.IndexOf(Help_Utils.Resource1.LicenseEntering_Link_Text);
            if (idx > -1)
            {
                LinkLabel.Link ll = new LinkLabel.Link(idx, Help_Utils.Resource1.LicenseEntering_Link_Text.Length);
                ll.Name = "HowtoLink";
                l_l.Links.Add(ll);
            }

            //Website link
            idx = -1;
            idx = l_l.Text.IndexOf(Help_Utils.Resource1.WebSite_Link_Text);
            if (idx > -1)
            {
                LinkLabel.Link ll = new LinkLabel.Link(idx, Help_Utils.Resource1.WebSite_Link_Text.Length);
                ll.Name = "WebSiteLink";
                l_l.Links.Add(ll);
            }

            return l_l;
        }

        /// <summary>
        /// Matches the AppDomain.UnhandledException signature; it only traces the sender and the
        /// exception object and does not stop termination.
        /// </summary>
        public static void HandleUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            string handler = "Unhandled exception handler: Sender = ";
            Trace.TraceError(handler + sender.ToString() + Environment.NewLine + e.ExceptionObject.ToString());
        }

        /// <summary>
        /// Matches the Application.ThreadException signature; because it only traces, a Windows
        /// Forms app using it keeps running after the exception.
        /// </summary>
        public static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            string handler = "Unhandled exception handler: Sender = ";
            Trace.TraceError(handler + sender.ToString() + Environment.NewLine + e.Exception.ToString());
        }

        /// <summary>
        /// Removes all html tags from text
        /// </summary>
        /// <param name="text">Text to be modified</param>
        /// <returns>Html tag free text</returns>
        public static string RemoveHTMLTags(string text)
        {
            // Null or empty input returns an empty string, never null.
            if (string.IsNullOrEmpty(text))
                return string.Empty;
            try
            {
                // Hashtable enumeration order is unspecified, so the order in which the entries
                // are processed is not fixed.
                Hashtable htmlTags = new Hashtable();
                htmlTags.Add(@"<", string.Empty);
                htmlTags.Add(@"<script", @"</script>");
                htmlTags.Add(@"<style", @"</style>");
                htmlTags.Add(@"<!--", string.Empty);
                htmlTags.Add(@"&nbsp", string.Empty);
                bool isTagFound;
                foreach (DictionaryEntry tag in htmlTags)
                {
                    string beginTag = tag.Key.ToString();
                    string closeTag = tag.Value.ToString();

                    isTagFound = true;
                    // Each pass removes the span from the key through the next ">" (";" for an
                    // entity), then, when the entry's value is non-empty, the first matching
                    // closing tag; only markup is removed, text between tags stays. The loop ends
                    // when no opening match remains, no end character follows it, or no closing
                    // tag is found.
                    do
                    {
                        int startPos = text.IndexOf(beginTag);
                        if (startPos == -1)
                            break;
                        int endPos = text.IndexOf(beginTag.StartsWith(@"<") ? @">" : @";", startPos);

                        if (startPos != -1 && endPos != -1)
                            text = text.Remove(startPos, endPos - startPos + 1);
                        else
                            isTagFound = false;

                        endPos = -1;
                        startPos = -1;

                        if (!string.IsNullOrEmpty(closeTag))
                        {
                            startPos = text.IndexOf(closeTag);
                            if (startPos == -1)
                                break;
                            endPos = text.IndexOf(@">", startPos);

                            if (startPos != -1 && endPos != -1)
                                text = text.Remove(startPos, endPos - startPos + 1);
                        }

                    } while (isTagFound);
                }
            }
            catch
            {

            }
            // Any exception is swallowed above, so the text may be returned only partly processed.
            return text;


        }

        /// <summary>
        /// Uses the vendor folder plus the current ChangesFolder value and does not create the
        /// folder.
        /// </summary>
        public static string GetConsoleDefaultRepositaryPath()
        {
            string currpath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"EllaVan");
            currpath = System.IO.Path.Combine(currpath, ChangesFolder);
            return currpath;
        }

        /// <summary>
        /// The cast does not validate, so an out-of-range number yields an undefined enum value,
        /// which the mapping switches below send to their default branches.
        /// </summary>
        public static eSessionProvider GetProviderEnumByOrder(int provider_order)
        {
            eSessionProvider result = (eSessionProvider)provider_order;
            return result;
        }

        /// <summary>
        /// Maps the provider to an Uninstall subkey name and returns that key's InstallLocation;
        /// the three AD-family providers share "AD", and unmapped providers fall back to a fixed
        /// product key.
        /// </summary>
        public static string GetProviderIntallPath(eSessionProvider prov)
        {
            string ident = string.Empty;

            switch (prov)
            {
                case eSessionProvider.espADCR:
                case eSessionProvider.espGPCR:
                case eSessionProvider.espECR:
                    {
                        ident = @"AD";
                        break;
                    }
                case eSessionProvider.espFSCR:
                    {
                        ident = @"FS";
                        break;
                    }
                case eSessionProvider.espSQLCR:
                    {
                        ident = @"SQL";
                        break;
                    }
                case eSessionProvider.espIUT:
                    {
                        ident = @"IUT";
                        break;
                    }
                case eSessionProvider.espPen:
                    {
                        ident = @"CP";
                        break;
                    }
                case eSessionProvider.espEventManager:
                    {
                        ident = @"EV";
                        break;
                    }
                case eSessionProvider.espVMI3:
                    {
                        ident = @"VMI3";
                        break;
                    }
                default:
                    ident = @"{A2828DF6-72FD-4ba8-AFFD-CC93050E2B59}";
                    break;
            }
            return GetProviderRegistryPath(ident);
        }

        /// <summary>
        /// Copies each database setting value from the old registry location to the new one under
        /// the same product, leaving the old values in place. The first failure is traced and stops
        /// the copy, so the new location may hold only part of the settings.
        /// </summary>
        public static void MoveSQLSettings(string product, string oldPath, string newPath)
        {
            try
            {
                string[] e = EllaVanLib.DB_Utils.GetDatabaseSettingsKeys(product, oldPath);
                if (e != null && e.Length > 0)
                {
                    foreach (string v in e)
                    {
                        object val = EllaVanLib.DB_Utils.GetRegistryDBSetting(product, oldPath, v);
                        EllaVanLib.DB_Utils.SetRegistryDBSetting(product, newPath, v, val);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(@"Error moving db settings: " + ex.ToString());
            }
        }

        /// <summary>
        /// Copies the provider's database settings into a per-object location: product code plus
        /// the encoded managed-object name, under the fixed friendly name. For espVMI3 the source
        /// keys and values come instead from a separate fixed product key with an empty friendly
        /// name; the first lookup still runs and is then replaced.
        /// </summary>
        public static void UpgradeSQLSettings(eSessionProvider prov, string managedObjectName)
        {
            string db_friendly_name = @"Session_Provider";
            // Encoding lets object names with characters that are not valid in names become a
            // single path segment; see ConvertNormalToEncodedManObjName.
            string mo = ConvertNormalToEncodedManObjName(managedObjectName);
            string product = GetProviderProductCode(prov);
            string pd = Path.Combine(product, mo);
            try
            {
                string[] e = EllaVanLib.DB_Utils.GetDatabaseSettingsKeys(db_friendly_name, product);
                if (prov == eSessionProvider.espVMI3)
                    e = EllaVanLib.DB_Utils.GetDatabaseSettingsKeys(string.Empty, @"EllaVan Sharepoint Pemissions Reporter");
                if (e != null && e.Length > 0)
                {
                    foreach (string v in e)
                    {
                        object val;
                        if (prov != eSessionProvider.espVMI3)
                            val = EllaVanLib.DB_Utils.GetRegistryDBSetting(db_friendly_name, product, v);
                        else
                            val = EllaVanLib.DB_Utils.GetRegistryDBSetting(string.Empty, @"EllaVan Sharepoint Pemissions Reporter", v);
                        EllaVanLib.DB_Utils.SetRegistryDBSetting(db_friendly_name, pd, v, val);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(@"Error moving db settings: " + ex.ToString());
            }
        }

        /// <summary>
        /// Event management uses a fixed library name; all others format the application name into
        /// the pattern, e.g. espFSCR gives the vendor prefix followed by "FSCR.dll".
        /// </summary>
        public static string GetProviderLibName(eSessionProvider prov)
        {
            string name = string.Empty;
            if (prov == eSessionProvider.espEventManager)
                name = "EllaVanEventManager.dll";
            else
            {
                string pattern = "EllaVan{0}.dll";
                name = string.Format(pattern, GetProviderApplication(prov));
            }

            return name;
        }

        /// <summary>
        /// Same lookup as GetProviderRegistryPath, applied to a fixed product code.
        /// </summary>
        public static string GetEMC_CorePath()
        {
            string path = string.Empty;
            string coreID = "{BD0783A9-425D-4906-81C3-2BEB9CE468B3}";

            Microsoft.Win32.RegistryKey RK = Microsoft.Win32.Registry.LocalMachine;
            string st = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
            Microsoft.Win32.RegistryKey RKey = RK.OpenSubKey(st + coreID);
            if (RKey == null)
            {
                Microsoft.Win32.RegistryKey RK2 = Microsoft.Win32.Registry.LocalMachine;
                string st2 = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\";
                RKey = RK2.OpenSubKey(st2 + coreID);
            }
            if (RKey != null)
            {
                path = RKey.GetValue("InstallLocation", false).ToString();
                RKey.Close();
            }
            return path;
        }
		
        /// <summary>
        /// Looks in the native Uninstall key first and falls back to the Wow6432Node view; empty
        /// string when neither key exists, "False" when the key lacks InstallLocation.
        /// </summary>
        public static string GetProviderRegistryPath(string productcode)
        {
            string path = string.Empty;
            Microsoft.Win32.RegistryKey RK = Microsoft.Win32.Registry.LocalMachine;
            string st = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
            Microsoft.Win32.RegistryKey RKey = RK.OpenSubKey(st + productcode);
            if (RKey == null)
            {
                Microsoft.Win32.RegistryKey RK2 = Microsoft.Win32.Registry.LocalMachine;
                string st2 = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\";
                RKey = RK2.OpenSubKey(st2 + productcode);
            }
            if (RKey != null)
            {
                path = RKey.GetValue("InstallLocation", false).ToString();
                RKey.Close();
            }
            return path;
        }

        public static string GetProviderRegistryValue(string productcode, string KeyName)
        {
            return GetProviderRegistryValue(productcode, KeyName, @"false");
        }

        /// <summary>
        /// The default is returned only when the key exists without the value; when neither
        /// Uninstall key exists the result is an empty string.
        /// </summary>
        public static string GetProviderRegistryValue(string productcode, string KeyName, string def_ret_val)
        {
            string path = string.Empty;
            Microsoft.Win32.RegistryKey RK = Microsoft.Win32.Registry.LocalMachine;
            string st = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
            Microsoft.Win32.RegistryKey RKey = RK.OpenSubKey(st + productcode);
            if (RKey == null)
            {
                Microsoft.Win32.RegistryKey RK2 = Microsoft.Win32.Registry.LocalMachine;
                string st2 = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\";
                RKey = RK2.OpenSubKey(st2 + productcode);
            }
            if (RKey != null)
            {
                path = RKey.GetValue(KeyName, def_ret_val).ToString();
                RKey.Close();
            }
            return path;
        }

        /// <summary>
        /// Opens the key writable in the native view, then Wow6432Node, and returns whether a key
        /// was found. Nothing is caught, so access or write exceptions reach the caller.
        /// </summary>
        public static bool SetProviderRegistryValue(string productcode, string KeyName, string settingVal)
        {
            Microsoft.Win32.RegistryKey RK = Microsoft.Win32.Registry.LocalMachine;
            string st = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
            Microsoft.Win32.RegistryKey RKey = RK.OpenSubKey(st + productcode, true);
            if (RKey == null)
            {
                Microsoft.Win32.RegistryKey RK2 = Microsoft.Win32.Registry.LocalMachine;
                string st2 = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\";
                RKey = RK2.OpenSubKey(st2 + productcode, true);
            }
            if (RKey != null)
            {
                RKey.SetValue(KeyName, settingVal);
                RKey.Close();
            }
            return !(RKey == null);
        }

        /// <summary>
        /// Stops only the first running process whose name equals the application name; it never
        /// waits for exit. When none is found the thrown exception is caught, and every other
        /// failure is swallowed the same way.
        /// </summary>
        public static void Kill_Session_Process(eSessionProvider session_provider)
        {

            string exe_name = GetProviderApplication(session_provider);
            try
            {
                Process[] processCollection = Process.GetProcessesByName(exe_name);
                if (processCollection.Length == 0)
                    throw new Exception();

                Process proc = null;
                foreach (Process item in processCollection)
                {
                    proc = item;
                    break;
                }
                proc.Kill();

            }
            catch
            {

            }
        }

        #region Generate session file names for fatal errors

        /// <summary>
        /// Cuts the provider variable at the first "Start", e.g. "FSCRStart" gives "FSCR"; returns
        /// null only when no "Start" occurs.
        /// </summary>
        public static string GetProviderApplication(eSessionProvider provider)
        {
            string p_name = GetProviderVariable(provider);
            int charpos = p_name.IndexOf(@"Start");
            if (charpos > -1)
                return p_name.Substring(0, charpos);
            return null;
        }

        /// <summary>
        /// Builds the log path as the folder, a backslash, the UTC timestamp from ConstructFileName
        /// and "-Log-ERROR.log", and also returns that suffix through provider_postfix.
        /// </summary>
        public static string GetPossibleFatalErrorSessionName(string path_to_dumps,
            eSessionProvider provider_enum,
            out string provider_postfix)
        {
            string filedate = ConstructFileName(DateTime.Now.ToUniversalTime());
            string postf = @"\";

            string s = path_to_dumps + postf + filedate.ToString();

            provider_postfix = @"-Log-ERROR.log";
            // string.Format puts the enum name only where the path holds "{0}"; other braces in
            // the folder path throw FormatException.
            return string.Format(s + provider_postfix, provider_enum);
        }

        /// <summary>
        /// Joins year, month, day, hour, minute and second with TABchar, without zero padding, so
        /// hour 9 and minute 5 appear as "9" and "5".
        /// </summary>
        public static string ConstructFileName(DateTime dt)
        {
            var result = dt.Year + TABchar + dt.Month + TABchar + dt.Day + TABchar + dt.Hour + TABchar + dt.Minute + TABchar + dt.Second;
            return result;
        }
		#endregion
		
        /// <summary>
        /// Session file naming and session folder layout; file names use the provider abbreviation
        /// and folders nest as base, "Sessions", object name, provider code.
        /// </summary>
        public static class Sessions
        {
            public const string SessionFolder = "Sessions";
            /// <summary>
            /// Public and writable; {0} receives the provider abbreviation and {1} the date string.
            /// </summary>
            public static string SessionFileNameMask = "{0}.{1}.xml";

            /// <summary>
            /// Creates a session file name for a provider from a provider and current connection (current date/time is subsituted)
            /// </summary>
            /// <param name="prov">Provider to use</param>
            /// <param name="dt">Date and time of session</param>
            /// <returns>Session file name</returns>
            public static string ConstructSessionFileName(eSessionProvider prov, DateTime dt)
            {
                // The date text comes from AD_Utils.ConstructFileName, not from this class's
                // ConstructFileName.
                return ConstructSessionFileName(prov, EllaVanLib .AD_Utils.ConstructFileName(dt));
            }

            /// <summary>
            /// Creates a session file name for a provider from the provider and any string
            /// </summary>
            /// <param name="prov">Session provider</param>
            /// <param name="anystring">Any string to use reported date</param>
            /// <returns></returns>
            public static string ConstructSessionFileName(eSessionProvider prov, string anystring)
            {
                // Example: espSQLCR and "x" give "SQLCR.x.xml".
                string pattern = Shared_Methods.Sessions.SessionFileNameMask;
                string provider_name = Shared_Methods.GetProviderAbv(prov);
                return string.Format(pattern, provider_name, anystring);
            }

            /// <summary>
            /// Gets the session repository for the specific provider and mo
            /// </summary>
            /// <param name="product_repos_path">Base session folder</param>
            /// <param name="prov_enum">Type of a provider to get session folder for</param>
            /// <param name="MOname">Fully-qualified Managed Object name for the subfolder</param>
            /// <returns>Fully qualified session repository path</returns>
            public static string GetSessionStorageFolder(string product_repos_path,
                eSessionProvider prov_enum, string MOname)
            {
                // The added backslash makes the first GetParent strip only that separator, so the
                // net effect is one level up: "C:\Data\AD\Sessions" becomes "C:\Data\AD". A root
                // path makes GetParent return null and ToString throw NullReferenceException.
                string changes_path = Directory.GetParent(product_repos_path + @"\").ToString();
                changes_path = Directory.GetParent(changes_path).ToString();
                return GetSessionStorageFolder_NCM(changes_path, Shared_Methods.GetProviderProductCode(prov_enum, true), MOname);
            }

            /// <summary>
            /// Gets the session repository for the specific provider name and mo
            /// </summary>
            /// <param name="product_repos_path">Base session folder</param>
            /// <param name="provider_name">Product code for the provider</param>
            /// <param name="MOname">Fully-qualified Managed Object name for the subfolder</param>
            /// <returns>Fully qualified session repository path</returns>
            public static string GetSessionStorageFolder(string product_repos_path,
                string provider_name, string MOname)
            {
                // Without an added separator this goes two levels up: "C:\Data\AD\Sessions"
                // becomes "C:\Data"; an input ending in a backslash goes only one level.
                string changes_path = Directory.GetParent(product_repos_path).ToString();
                changes_path = Directory.GetParent(changes_path).ToString();
                return GetSessionStorageFolder_NCM(changes_path, provider_name, MOname);
            }

            /// <summary>
            /// Gets the NCM session repository for the specific provider and mo
            /// </summary>
            /// <param name="NCM_repository_path">Base NCM session folder</param>
            /// <param name="provider_name">Product code for the provider</param>
            /// <param name="MOname">Fully-qualified Managed Object name for the subfolder</param>
            /// <returns>Fully qualified session repository path</returns>
            public static string GetSessionStorageFolder_NCM(string NCM_repository_path,
                string provider_name, string MOname)
            {
                //get sessions subfolder
                string result = System.IO.Path.Combine(NCM_repository_path, @"Sessions");

                //get MO subfolder
                result = System.IO.Path.Combine(result, MOname);

                //provider subfolder
                result = System.IO.Path.Combine(result, provider_name);

                // Layout is base, "Sessions", object name, provider code, e.g. "C:\Data", "srv"
                // and "FS" give "C:\Data\Sessions\srv\FS".
                return result;
            }
        }

        /// <summary>
        /// Applies XmlConvert.EncodeName (a space becomes "_x0020_"), then AD_Utils.EscapeString,
        /// then turns every "%" into TABchar; ConvertEncodedManObjNameToNormal undoes the steps in
        /// reverse order.
        /// </summary>
        public static string ConvertNormalToEncodedManObjName(string moname)
        {
            string result = moname;
            result = XmlConvert.EncodeName(result);
            result = EllaVanLib.AD_Utils.EscapeString(result);
            result = result.Replace(@"%", TABchar);
            return result;
        }

        public static string ConvertEncodedManObjNameToNormal(string moname)
        {
            string result = moname;
            // Every TABchar occurrence becomes "%", so a name whose encoded text already held
            // TABchar does not decode back unchanged.
            result = result.Replace(TABchar, @"%"); 
            result = EllaVanLib.AD_Utils.UnescapeString(result);
            result = XmlConvert.DecodeName(result);
            return result;
        }

        /// <summary>
        /// The AD family shares the vendor prefix plus "ADStart" and espVMI3 gets its own prefixed
        /// name; all other providers give the abbreviation plus "Start", e.g. espFSCR gives
        /// "FSCRStart". Every branch ends in "Start", which GetProviderApplication cuts on.
        /// </summary>
        public static string GetProviderVariable(eSessionProvider session_provider)
        {
            const string pref = @"EllaVan.";
            string p_name = pref + Guid.NewGuid().ToString();

            string app_param = @"Start";
            string abv = Shared_Methods.GetProviderAbv(session_provider);
            switch (session_provider)
            {
                case eSessionProvider.espADCR:
                case eSessionProvider.espGPCR:
                    p_name = pref + @"AD" + app_param;
                    break;
                case eSessionProvider.espECR:
                    p_name = pref + @"AD" + app_param;
                    break;
                case eSessionProvider.espVMI3:
                    p_name = pref + @"SharePoint" + app_param;
                    break;
                default:
                    p_name = abv + app_param;
                    break;
            }
            return p_name;
        }

        /// <summary>
        /// Same codes as GetProviderProductCode except event management, which gets the vendor
        /// prefix, a space and "EV"; unmapped providers return null.
        /// </summary>
        public static string GetProviderTaskNameMiddlePart(eSessionProvider prov_enum)
        {
            string ident = null;
            const string prefix = @"EllaVan";

            switch (prov_enum)
            {
                case eSessionProvider.espADCR:
                case eSessionProvider.espGPCR:
                case eSessionProvider.espECR:
                    ident = @"AD";
                    break;
                case eSessionProvider.espFSCR:
                    ident = @"FS";
                    break;
                case eSessionProvider.espIUT:
                    ident = @"IUT";
                    break;
                case eSessionProvider.espPen:
                    ident = @"CP";
                    break;
                case eSessionProvider.espEventManager:
                    ident = prefix + @" " + GetProviderProductCode(prov_enum);
                    break;
                case eSessionProvider.espSQLCR:
                    ident = @"SQL";
                    break;
                case eSessionProvider.espVMI3:
                    ident = @"VMI3";
                    break;
                default:
                    break;
            }
            return ident;
        }

        /// <summary>
        /// The AD family collapses to "AD"; unmapped providers return null, which breaks callers
        /// that combine the code into paths.
        /// </summary>
        public static string GetProviderProductCode(eSessionProvider prov_enum)
        {
            string ident = null;

            switch (prov_enum)
            {
                case eSessionProvider.espADCR:
                case eSessionProvider.espGPCR:
                case eSessionProvider.espECR:
                    ident = @"AD";
                    break;
                case eSessionProvider.espFSCR:
                    ident = @"FS";
                    break;
                case eSessionProvider.espIUT:
                    ident = @"IUT";
                    break;
                case eSessionProvider.espPen:
                    ident = @"CP";
                    break;
                case eSessionProvider.espEventManager:
                    ident = @"EV";
                    break;
                case eSessionProvider.espSQLCR:
                    ident = @"SQL";
                    break;
                case eSessionProvider.espVMI3:
                    ident = @"VMI3";
                    break;
                default:
                    break;
            }
            return ident;
        }

        /// <summary>
        /// Separates the AD family: espGPCR gives "GPO" and espECR gives "EV", the same code as
        /// espEventManager; everything else defers to the one-argument overload.
        /// </summary>
        public static string GetProviderProductCode(eSessionProvider prov_enum, bool ADProviders)
        {
            string ident = null;

            switch (prov_enum)
            {
                case eSessionProvider.espADCR:
                    ident = @"AD";
                    break;
                case eSessionProvider.espGPCR:
                    ident = @"GPO";
                    break;
                case eSessionProvider.espECR:
                    ident = @"EV";
                    break;
                default:
                    ident = GetProviderProductCode(prov_enum);
                    break;
            }
            return ident;
        }

        public static void RunEllaVanSalesURL()
        {
            // Process.Start with a URL opens it in the default handler through the shell.
            Process.Start(Help_Utils.Resource1.Sales_URL);
        }

        public static void RunEllaVanOrderSupportURL(string product)
        {
            string Order = Help_Utils.Resource1.Order_Support_URL_pattern;

            // The product text is formatted into the order-support URL pattern before it is
            // opened.
            Process.Start(string.Format(Order, product));
        }
        #endregion

        /// <summary>
        /// Moves a tree by recreating it: creates the target, recurses into subfolders first, moves
        /// the files, then tries to delete the now empty source.
        /// </summary>
        public static bool MoveFolder(string from, string to)
        {
            bool done = true;
            try
            {
                System.IO.Directory.CreateDirectory(to);

                string[] subfolders = System.IO.Directory.GetDirectories(from, @"*", System.IO.SearchOption.TopDirectoryOnly);
                foreach (string item in subfolders)
                    if (!MoveFolder(item, System.IO.Path.Combine(to, System.IO.Path.GetFileName(item))))
                        done = false;

                //Handle files in the source folder           
                string[] files = System.IO.Directory.GetFiles(from);
                foreach (string item in files)
                {
                    string oldfile = item;
                    string newfile = System.IO.Path.Combine(to, System.IO.Path.GetFileName(item));
                    // File.Move throws if the target file exists; the outer catch then returns
                    // false and the remaining files stay in the source.
                    System.IO.File.Move(oldfile, newfile);
                }
                try
                {
                    // Non-recursive delete fails while anything is left in the source; that
                    // failure is swallowed and the source folder stays.
                    System.IO.Directory.Delete(from);
                }
                catch
                {
                }
            }
            catch
            {
                done = false;
            }
            return done;
        }

        public static string GetProviderSubscriptionDataPath(string managedObjectName)
        {
            return GetProviderSubscriptionDataPath(managedObjectName, DirectoryMode.Open);
        }

        /// <summary>
        /// Returns the subscription folder under the configuration storage, then the object name;
        /// both levels are created only in OpenOrCreate mode.
        /// </summary>
        public static string GetProviderSubscriptionDataPath(string managedObjectName, DirectoryMode mode)
        {
            string path = GetConfigurationStoragePath(ResourcesEx.SubscriptionFolderName, mode);
            path = System.IO.Path.Combine(path, managedObjectName);
            if (System.IO.Directory.Exists(path) == false)
                if (mode == DirectoryMode.OpenOrCreate)
                    System.IO.Directory.CreateDirectory(path);
            return path;
        }

        #region Registry and path names for subscription functionality

        public static string GetProviderSubscriptionFilePath(string managedObjectName, eSessionProvider provider)
        {
            return GetProviderSubscriptionFilePath(managedObjectName, DirectoryMode.Open, provider);
        }

        /// <summary>
        /// The file name pattern receives the full enum member name such as "espFSCR", not the
        /// abbreviation from GetProviderAbv.
        /// </summary>
        public static string GetProviderSubscriptionFilePath(string managedObjectName, DirectoryMode mode,
            eSessionProvider provider)
        {
            string path = GetProviderSubscriptionDataPath(managedObjectName, mode);
            return System.IO.Path.Combine(path, string.Format(ResourcesEx.SubscriptionFileName, provider.ToString()));
        }
        #endregion 

        /// <summary>
        /// Replaces the searched person with the matching key of the hashtable (case-insensitive), first letter in upper case.
        /// </summary>
        /// <param name="whowhenHash">HashTable whose keys are person names</param>
        /// <param name="searchPerson">Person name to look up; receives the matching key</param>
        public static void GetUnDuplicatePerson(Hashtable whowhenHash, ref string searchPerson)
        {
            // Stops at the first case-insensitive match; with no match searchPerson keeps its
            // value. Keys must be strings, or the loop throws InvalidCastException.
            foreach (string key in whowhenHash.Keys)
            {
                if (searchPerson.Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    // The returned value comes from the stored key, normalized: "ADMIN" matching
                    // key "admin" becomes "Admin".
                    searchPerson = UpperFirstChar(key);
                    break;
                }
            }

        }

        /// <summary>
        /// Upper-cases the first character and lower-cases the rest; a one-character input is only
        /// upper-cased and an empty one stays empty.
        /// </summary>
        private static string UpperFirstChar(string input)
        {
            string result = string.Empty;
            if (input.Length > 1)
                result = input[0].ToString().ToUpper() + input.Substring(1).ToLower();
            else
                result = input.ToUpper();
            return result;
        }
    }
    #endregion

}
