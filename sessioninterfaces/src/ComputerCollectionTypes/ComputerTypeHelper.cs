/*
 * Turns a ComputerType flag combination into readable text by testing each known flag in a fixed
 * order.
 */
using System.Collections.Generic;

namespace sessioninterfaces.ComputerCollectionTypes
{
    /// <summary>
    /// Provides helper routines for <see cref="ComputerType"/>.
    /// </summary>
    public static class ComputerTypeHelper
    {
        /// <summary>
        /// Returns the full name of a computer type given its value.
        /// </summary>
        public static string GetString(ComputerType value)
        {
            // Names are joined in the order domain controllers, member servers, workstations. For
            // example, DomainControllers|Workstations gives "Domain controllers, Workstations",
            // and a value with none of the three gives an empty string.
            List<string> list = new List<string>();
            if (IsSet(value, ComputerType.DomainControllers))
                list.Add("Domain controllers");
            if (IsSet(value, ComputerType.MemberServers))
                list.Add("Member servers");
            if (IsSet(value, ComputerType.Workstations))
                list.Add("Workstations");
            return string.Join(", ", list.ToArray());
        }

        /// <summary>
        /// Returns true if the flag is set in the value.
        /// </summary>
        public static bool IsSet(ComputerType value, ComputerType flag)
        {
            // True only when every bit of flag is present in value, so a multi-bit flag needs all
            // of its bits.
            return ((int)value & (int)flag) == (int)flag;
        }
    }
}
