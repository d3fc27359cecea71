/*
 * Creates a uniquely named folder under the temp path on construction and deletes it with all its
 * contents on Dispose, ignoring IO and access errors there. File only joins a name onto the folder
 * without creating anything, while Sub also creates the sub-folder.
 */
using System;
using System.IO;

namespace Security.Tests
{
    /// <summary>
    /// A fresh folder under the temp path, removed on Dispose.
    /// </summary>
    internal sealed class TempDir : IDisposable
    {
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "t-" + Guid.NewGuid().ToString("N"));

        public TempDir()
        {
            Directory.CreateDirectory(Path);
        }

        public string File(string name)
        {
            return System.IO.Path.Combine(Path, name);
        }

        /// <summary>A sub-folder, made.</summary>
        public string Sub(string name)
        {
            string p = System.IO.Path.Combine(Path, name);
            Directory.CreateDirectory(p);
            return p;
        }

        public void Dispose()
        {
            try { Directory.Delete(Path, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}
