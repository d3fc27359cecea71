using System;
using System.Globalization;

namespace EllaVanLib
{
    /// <summary>
    /// Helpers for the times stored in event and snapshot files.
    /// </summary>
    public static class Repository_Utils
    {
        /// <summary>
        /// The UTC time a text holds (a date and time, read as UTC unless it names its zone);
        /// DateTime.MinValue for an empty or unreadable text.
        /// </summary>
        public static DateTime ParseDateTime(string text)
        {
            DateTime result;
            if (!string.IsNullOrEmpty(text) && DateTime.TryParse(text.Trim(), CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out result))
                return result;
            return DateTime.MinValue;
        }
    }
}
