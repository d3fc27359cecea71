/*
 * Exposes a counter delegate that reports how many licensed items a list holds by returning the
 * list's element count.
 */
using System.Collections.Generic;

namespace SCMLib
{
    public class LicHelper
    {
        internal static int CountLicensedItems(List<sessioninterfaces.LicensedItem> items)
        {
            return items.Count;
        }

        public static sessioninterfaces.LicensedItemsCounter ItemsCounter
        {
            get { return new sessioninterfaces.LicensedItemsCounter(CountLicensedItems); }
        }
    }
}
