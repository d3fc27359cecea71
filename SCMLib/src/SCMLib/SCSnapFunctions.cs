using System;
using System.Globalization;
using System.IO;

namespace SCMLib
{
    /// <summary>
    /// Names and places of a profile's stored data: the per-server folders of a managed object
    /// in the repository and the time-stamped names of its snapshot, changes and session files.
    /// </summary>
    public static class SCSnapFunctions
    {
        private const string UnifiedDateFormat = "yyyy-MM-dd_HH-mm-ss";
        private const string UnifiedDateWithMsFormat = "yyyy-MM-dd_HH-mm-ss-fff";

        /// <summary>
        /// The folder that holds one folder per server for the managed object (profile):
        /// repository, server repositories folder, managed object, then the edition's folder, so
        /// the run-level Sessions folder beside it is never taken for a server.
        /// </summary>
        public static string GetManagedObjectDataDir(string reposPath, string managedObjectName, EditionType edition)
        {
            return Funcs.Combine(reposPath, Globals.ServerRepositoriesDirName, managedObjectName, edition.ToString());
        }

        /// <summary>
        /// The time to the second, as stored files are named (UTC times are passed).
        /// </summary>
        public static string GetUnifiedDate(DateTime time)
        {
            return time.ToString(UnifiedDateFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The time to the millisecond.
        /// </summary>
        public static string GetUnifiedDateWithMs(DateTime time)
        {
            return time.ToString(UnifiedDateWithMsFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The name of the files of the session that started at the time, without extension.
        /// </summary>
        public static string GetSnapshotFileNameWoExt(DateTime time)
        {
            return GetUnifiedDate(time);
        }

        public static string GetSnapshotFileName(DateTime time, EditionType edition)
        {
            return GetSnapshotFileNameWoExt(time) + Globals.SnapshotFileExtension(edition);
        }

        /// <summary>
        /// The UTC time a stored file was named after; the extension is cut off the file name
        /// first. Throws FormatException when the name holds no such time.
        /// </summary>
        public static DateTime ParseDateTime(string fileName, string extension)
        {
            string name = Path.GetFileName(fileName);
            if (!string.IsNullOrEmpty(extension) && name.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
                name = name.Substring(0, name.Length - extension.Length);

            return DateTime.ParseExact(name, new string[] { UnifiedDateFormat, UnifiedDateWithMsFormat },
                CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }
    }
}
