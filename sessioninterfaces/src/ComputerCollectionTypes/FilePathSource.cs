/*
 * Supplies computer names from a text file, either read fresh on each call or taken from a cached
 * list that a FileSystemWatcher keeps current. GetItems fills the cache on first use and may start
 * the watcher, whose events reload or drop the cache. Setting Path or calling
 * CloseWatcherAndClearItems disposes the watcher and empties the cache, so the next call reads the
 * new file. Equality and hashing depend only on the path, ignoring case.
 */
using System;
using System.Collections.Generic;
using EllaVanLib;
using System.IO;

namespace sessioninterfaces.ComputerCollectionTypes
{
    [Serializable]
    public class FilePathSource : SharedObjectSource, IEquatable<FilePathSource>, ICloneable
    {
        public FilePathSource() { }

        public FilePathSource(string filePath)
        {
            _path = filePath;
        }

        /// <summary>
        /// Volatile because watcher events replace or null this reference from other threads while
        /// GetItems reads it.
        /// </summary>
        private volatile List<string> _items;
        [NonSerialized]
        private FileSystemWatcher fsw;
        private string _path;

        public string Path
        {
            get { return _path; }
            set
            {
                _path = value;
                // The old watcher still targets the previous file, so it is dropped together with
                // the cached lines.
                CloseWatcherAndClearItems();
            }
        }

        public override string ToString()
        {
            return _path;
        }

        public override string ToStringEx()
        {
            return System.IO.Path.GetFileName(_path);
        }

        public override object Clone()
        {
            // Copies only the path; the copy starts with no cached items and no watcher.
            return new FilePathSource(_path);
        }

        public override bool Equals(SharedObjectSource other)
        {
            return Equals(other as FilePathSource);
        }

        #region IEquatable<FilePathSource> Members

        public bool Equals(FilePathSource other)
        {
            if (other == null) return false;
            if (GetType() != other.GetType()) return false;
            if (Object.ReferenceEquals(this, other)) return true;
            return _path.Equals(other._path, StringComparison.CurrentCultureIgnoreCase);
        }

        public override int GetHashCode()
        {
            // Upper-casing keeps the hash consistent with the case-insensitive Equals, so
            // "C:\List.txt" and "c:\list.txt" hash alike.
            return _path.ToUpper().GetHashCode();
        }

        #endregion

        public List<string> GetItems(bool readOnce, bool enableWatching)
        {
            // readOnce reads the file anew and leaves the cache and watcher untouched.
            if (readOnce)
            {
                return AD_Utils.LoadTxtToList(_path);
            }
            else
            {
                List<string> items = _items;
                if (items == null)
                {
                    items = AD_Utils.LoadTxtToList(_path);
                    _items = items;
                }
                // The watcher is created once and watches only this file name in its directory.
                // After a delete the cache is null, and the next call reloads it.
                if (enableWatching && fsw == null) //new file watch
                {
                    string dir = System.IO.Path.GetDirectoryName(_path);
                    string file = System.IO.Path.GetFileName(_path);
                    fsw = new FileSystemWatcher(dir, file);
                    fsw.IncludeSubdirectories = false;
                    fsw.Created += new FileSystemEventHandler(ChangeFile);
                    fsw.Deleted += (object obj, FileSystemEventArgs e) => { _items = null; };
                    fsw.Changed += new FileSystemEventHandler(ChangeFile);
                    fsw.EnableRaisingEvents = true;
                }
                return items;
            }
        }

        private void ChangeFile(object obj, FileSystemEventArgs e)
        {
            _items = AD_Utils.LoadTxtToList(_path);
        }

        public void CloseWatcherAndClearItems()
        {
            if (fsw != null)
            {
                fsw.EnableRaisingEvents = false;
                fsw.Dispose();
                fsw = null;
            }
            _items = null;
        }

        /// <summary>
        /// The path must be given and name an existing file.
        /// </summary>
        public override bool Validate(out string str)
        {
            str = string.Empty;
            if (string.IsNullOrEmpty(_path))
            {
                str = "Empty string";
                return false;
            }
            if (!File.Exists(_path))
            {
                str = string.Format("File '{0}' not found", _path);
                return false;
            }
            return true;
        }

        public override string SourceTypeName
        {
            get { return "Path to the text file"; }
        }
    }
}
