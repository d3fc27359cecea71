/*
 * Delivery history of a product's reports, kept in the registry under
 * HKLM\SOFTWARE\EllaVan\<product key>\Reports: how many reports were made and when the last one was.
 */
using System;
using System.Globalization;
using Microsoft.Win32;

namespace EllaVanLib
{
    public static partial class DB_Utils
    {
        /// <summary>
        /// Records a report of the object and tells how many came before it and when the previous
        /// one was. Without the full edition the history is not kept and the notice says so.
        /// </summary>
        public static string GetReportsInfo2(bool fullVersion, string productKey, string notAvailable, string extraInfo, string objectName)
        {
            string text;
            if (!fullVersion)
            {
                text = string.Format("Report history of {0}: {1}", objectName, notAvailable);
            }
            else
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Updater.GetKey(productKey + @"\Reports")))
                {
                    int count = Convert.ToInt32(key.GetValue("Count", 0));
                    string last = key.GetValue("Last") as string;
                    text = count == 0
                        ? string.Format("This is the first report of {0}.", objectName)
                        : string.Format("Reports of {0} before this one: {1}; the previous one was made {2}.", objectName, count,
                            DateTime.Parse(last, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).ToLocalTime());
                    key.SetValue("Count", count + 1);
                    key.SetValue("Last", DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));
                }
            }
            if (!string.IsNullOrEmpty(extraInfo))
                text += Environment.NewLine + extraInfo;
            return text;
        }
    }
}
