using System;
using Microsoft.Win32;

namespace EllaVanLib
{
    /// <summary>
    /// The products' settings keys and their update notice. The updater keeps the newest version
    /// it learnt of for a product as the value LatestVersion of HKLM\SOFTWARE\EllaVan\&lt;product&gt;\Update;
    /// the notice tells of it when it is newer than the running version.
    /// </summary>
    public class Updater
    {
        private readonly string title, productCode, version, helpPage;

        public Updater(string title, string productCode, string version, string helpPage)
        {
            this.title = title;
            this.productCode = productCode;
            this.version = version;
            this.helpPage = helpPage;
        }

        /// <summary>
        /// When an update check is asked for, tells the user of a newer version the updater learnt of.
        /// </summary>
        public void StartUpdate(LicenseHelper license, bool updateRequested)
        {
            if (!updateRequested)
                return;
            string info = GenerateUpdateInfo(title, productCode, version, helpPage);
            if (info.Length > 0)
                System.Windows.Forms.MessageBox.Show(info, title);
        }

        private const string SettingsRoot = @"SOFTWARE\EllaVan";

        /// <summary>
        /// The full path, under HKEY_LOCAL_MACHINE, of a products' settings key.
        /// </summary>
        public static string GetKey(string subKey)
        {
            if (string.IsNullOrEmpty(subKey))
                return SettingsRoot;
            return SettingsRoot + @"\" + subKey.Trim('\\');
        }

        /// <summary>
        /// A text telling that a newer version of the product is available, with the page to read
        /// about it; empty when none is known or the running one is the newest.
        /// </summary>
        public static string GenerateUpdateInfo(string title, string productCode, string version, string helpPage)
        {
            if (string.IsNullOrEmpty(productCode) || string.IsNullOrEmpty(version))
                return string.Empty;

            string latest;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(GetKey(productCode + @"\Update")))
            {
                latest = key == null ? null : key.GetValue("LatestVersion") as string;
            }

            Version running, newest;
            if (string.IsNullOrEmpty(latest) || !Version.TryParse(version, out running) || !Version.TryParse(latest, out newest))
                return string.Empty;
            if (newest <= running)
                return string.Empty;

            return string.Format("A newer version of {0} is available: {1} (this is {2}).{3}See {4}",
                title, latest, version, Environment.NewLine, helpPage);
        }
    }
}
