/*
 * Database settings of the maker's products, kept in the registry as values under
 * HKLM\SOFTWARE\EllaVan\<product>\<path>\Database (empty parts are left out).
 * The class is partial so that the other database helpers can live in files of their own.
 */
using System;
using Microsoft.Win32;

namespace EllaVanLib
{
    public static partial class DB_Utils
    {
        private const string SettingsRoot = @"SOFTWARE\EllaVan";
        private const string DatabaseKey = "Database";

        private static string GetSettingsKeyPath(string product, string path)
        {
            string key = SettingsRoot;
            foreach (string part in new string[] { product, path, DatabaseKey })
            {
                if (!string.IsNullOrEmpty(part))
                    key += @"\" + part.Trim('\\');
            }
            return key;
        }

        /// <summary>
        /// Names of the stored database settings; an empty array when there are none.
        /// </summary>
        public static string[] GetDatabaseSettingsKeys(string product, string path)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(GetSettingsKeyPath(product, path)))
            {
                return key == null ? new string[0] : key.GetValueNames();
            }
        }

        /// <summary>
        /// The stored value of a database setting, or null when it is not set.
        /// </summary>
        public static object GetRegistryDBSetting(string product, string path, string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(GetSettingsKeyPath(product, path)))
            {
                return key == null ? null : key.GetValue(name);
            }
        }

        /// <summary>
        /// Stores a database setting, creating its key when needed; a null value is not stored.
        /// </summary>
        public static void SetRegistryDBSetting(string product, string path, string name, object value)
        {
            if (value == null)
                return;
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(GetSettingsKeyPath(product, path)))
            {
                key.SetValue(name, value);
            }
        }
    }
}
