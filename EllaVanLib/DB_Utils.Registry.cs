/*
 * Settings the maker's products keep under HKLM\SOFTWARE\EllaVan\<path>: the key a product works
 * with and the database connection string stored in it.
 */
using Microsoft.Win32;

namespace EllaVanLib
{
    public static partial class DB_Utils
    {
        /// <summary>
        /// The writable settings key at the path, created when missing; the value name tells
        /// which setting the caller is after (the key holds it beside the others).
        /// </summary>
        public static RegistryKey GetOrCreateWorkedRegistryKey(string path, string valueName)
        {
            return Registry.LocalMachine.CreateSubKey(SettingsRoot + @"\" + path.Trim('\\'));
        }

        /// <summary>
        /// The connection string stored under the value name at the path; null when not set.
        /// </summary>
        public static string GetDBConnectString(string valueName, string path)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(SettingsRoot + @"\" + path.Trim('\\')))
            {
                return key == null ? null : key.GetValue(valueName) as string;
            }
        }
    }
}
