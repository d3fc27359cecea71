using System.Globalization;

namespace sessioninterfaces
{
    /// <summary>
    /// Display settings shared by the object sources.
    /// </summary>
    public static class Sett
    {
        /// <summary>
        /// Culture used to change the case of display texts.
        /// </summary>
        public static CultureInfo culture = CultureInfo.CurrentCulture;
    }
}
