/*
 * Records, for each session provider, whether its product code is licensed in full, in a static
 * table filled by InitFreeFull, and answers queries from that table. InitFreeFull must run for a
 * provider before that provider is queried. GetFreeOrExpiredProviderNames turns the entries that
 * are not full into a readable list.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using EllaVanLib;


namespace sessioninterfaces
{
    public class FullVersionChecker
    {
        public static List<eSessionProvider> list_exclude_ADRepNode
            = new List<eSessionProvider> { eSessionProvider.espIUT, eSessionProvider.espPen };


        public static Hashtable FreeFullVersionsTable = null;

        public static void InitFreeFull(eSessionProvider provider)
        {
            if (FreeFullVersionsTable == null)
            {
                FreeFullVersionsTable = new Hashtable();
            }
            // Recomputed on every call, so the latest license check replaces any earlier one.
            FreeFullVersionsTable[provider] = AD_Utils.IsFullVersion(Shared_Methods.GetProviderProductCode(provider));
        }

        public static bool IsProividerFullVersion(eSessionProvider provider)
        {
            if (FreeFullVersionsTable == null)
                return false;
            // For a provider never initialised the lookup is null, and unboxing it to bool throws
            // NullReferenceException.
            return (bool)FreeFullVersionsTable[provider];
        }

        public static bool MBProividerFullVersion(eSessionProvider provider)
        {
            // Bypasses the table and asks the license check directly each time.
            return AD_Utils.IsFullVersion(Shared_Methods.GetProviderProductCode(provider));
        }

        /// <summary>
        /// True when nothing was initialised or no recorded provider is full.
        /// </summary>
        public static bool IsAllProvidersFree()
        {
            if (FreeFullVersionsTable == null)
                return true;

            foreach (eSessionProvider provider in FreeFullVersionsTable.Keys)
            {
                if ((bool)FreeFullVersionsTable[provider])
                {
                    return false;
                }
            }
            return true;
        }

        public static string GetFreeOrExpiredProviderNames()
        {
            // Keyed by product code, so providers that share a code are listed once.
            Hashtable ht = new Hashtable();
            string props = String.Empty;
            // Assumes the table exists; before any InitFreeFull this throws
            // NullReferenceException.
            foreach (eSessionProvider provider in FreeFullVersionsTable.Keys)
            {
                if ((bool)FreeFullVersionsTable[provider])
                    continue;
                string productname = Shared_Methods.GetProviderProductCode(provider);
                ht[productname] = productname;

            }
            foreach (string productname in ht.Keys)
            {
                if (!string.IsNullOrEmpty(props))
                {
                    // Exactly two codes join as A, _AND, B. Three or more are separated by _COMMA
                    // throughout, in the Hashtable's order, which is unspecified.
                    if (ht.Count == 2)
                        props += Shared_Strings._AND;
                    else
                        props += Shared_Strings._COMMA;
                }
                props += ht[productname].ToString();
            }
            return props;
        }
    }

}
