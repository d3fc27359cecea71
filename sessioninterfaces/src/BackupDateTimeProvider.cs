/*
 * Produces unique backup file paths in a checked directory and lists the backups already there.
 * The directory is validated in the constructor and on every Path assignment before _path changes,
 * so Name and AvailableBackups work on a path that existed when it was set.
 */
using System;
using System.IO;
using EllaVanLib;

namespace sessioninterfaces
{
    public class BackupDateTimeProvider : IBackupProvider
    {
        public const string EXTENSION = ".bak";
        public const int MAX_GENERATION_ATTEMPS = 20;

        private string _path;

        public BackupDateTimeProvider(string path)
        {
            CheckForDirectoryExists(path);
            _path = path;
        }

        public string Path
        {
            get { return _path; }
            set
            {
                CheckForDirectoryExists(value);
                _path = value;
            }
        }

        /// <summary>
        /// Throws ArgumentNullException for null and DirectoryNotFoundException for a missing
        /// directory; callers run it before assigning, so a rejected value never replaces the
        /// current path.
        /// </summary>
        private void CheckForDirectoryExists(string path)
        {
            if (path == null)
                throw new ArgumentNullException("path should be set to valid value before using BackupDateTimeProvider");
                
            if (!Directory.Exists(path))
                throw new DirectoryNotFoundException(String.Format("Directory '{0}' specified did not exist", path));
        }

        public string Name()
        {
            string backupName = String.Empty;
            int attemps = 0;
            // Each attempt re-reads DateTime.Now, and the loop retries only while the candidate
            // file already exists, up to MAX_GENERATION_ATTEMPS (20) times.
            do
            {
                backupName = System.IO.Path.Combine(_path, AD_Utils.ConstructFileName(DateTime.Now)) + EXTENSION;
                attemps++;
            }
            while (File.Exists(backupName) && attemps < MAX_GENERATION_ATTEMPS);
            // Throws only when all 20 attempts produced an existing file; otherwise the last,
            // unused candidate is returned.
            if ((attemps >= MAX_GENERATION_ATTEMPS) && File.Exists(backupName))
            {
                throw new Exception("Are you sure you have required permissions?");
            }

            return backupName;
        }

        public string[] AvailableBackups()
        {
            // Searches only the top level of _path.
            return Directory.GetFiles(_path, "*.*bak", SearchOption.TopDirectoryOnly);           
        }
    }
}
