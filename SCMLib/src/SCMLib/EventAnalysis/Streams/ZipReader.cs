/*
 * Streams objects of type T out of a list of zip archives, reading every entry of each archive in
 * order and deserializing consecutive objects with BinaryFormatter through a KnownTypesBinder.
 * MoveNext opens the first archive lazily, then tries the current entry, the next entry and the
 * next archive until an object is read or the list runs out. Archives that fail to open are
 * skipped, and a null name ends the sequence.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace SCMLib.EventAnalysis.Streams
{
    /// <summary>
    /// The reader is its own enumerator; GetEnumerator returns a new reader over a copy of the
    /// list, so each enumeration has its own position.
    /// </summary>
    public class ZipReader<T> : IEnumerable<T>, IEnumerator<T>, IReader<T>
    {
        private string fileName;
        private int fileIndex = -1;
        private List<string> fileList = new List<string>();

        private bool initialized = false;
        private FileStream fs;
        private InflaterInputStream iis;
        /// <summary>
        /// Zero-based index of the open entry, -1 when none is open; numIndexInFile is the
        /// archive's entry count.
        /// </summary>
        private long indexInFile = -1;
        private long numIndexInFile = -1;
        private ZipFile zf;
        private BinaryFormatter bf = new BinaryFormatter { Binder = new sessioninterfaces.ChangesManager.KnownTypesBinder() };
        private T current;

        public ZipReader(string fileName)
        {
            this.fileList.Add(fileName);
        }

        public ZipReader(List<string> fileList)
        {
            this.fileList.AddRange(fileList);
        }

        public void Init()
        {
            if (!initialized)
            {
                if (this.OpenFile())
                    this.OpenEntry();

                initialized = true;
            }
        }

        /// <summary>
        /// Returns false when the list is exhausted or the next name is null; an archive that
        /// throws while opening is skipped by recursing, so one call may step over several files.
        /// </summary>
        private bool OpenFile()
        {
            this.CloseFile();
            if (fileIndex < fileList.Count - 1)
            {
                fileIndex++;
                fileName = fileList[fileIndex];

                if (fileName == null)
                    return false;
            }
            else
            {
                return false;
            }

            try
            {
                fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                zf = new ZipFile(fs);

                numIndexInFile = zf.Count;
                
            }
            catch (Exception)
            {
                return this.OpenFile();
            }
            
            return true;
        }

        /// <summary>
        /// An archive with zero entries has numIndexInFile 0, so indexInFile -1 already counts as
        /// the last entry and the file is closed.
        /// </summary>
        private bool OpenEntry()
        {
            if (zf == null || indexInFile == numIndexInFile - 1)
            {
                this.CloseFile();
                return false;
            }
            else
            {
                indexInFile++;
                iis = (InflaterInputStream)zf.GetInputStream(indexInFile);
            }

            return true;
        }

        private bool GetNextValues()
        {
            if (iis == null)
                return false;

            try
            {
                // An empty entry ends it; a deserialization error also returns false, so MoveNext
                // moves past the rest of that entry.
                if (iis.Available == 0)
                    return false;

                current = (T)bf.Deserialize(iis);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        private void CloseFile()
        {
            this.fileName = null;
            this.indexInFile = -1;
            if (this.iis != null)
            {
                this.iis.Close();
                this.iis = null;
            }

            if (zf != null)
                zf.Close();
            zf = null;
            if (fs != null)
                fs.Close();
            fs = null;
        }

        #region IEnumerator<T> Members

        /// <summary>
        /// Resetting fileIndex and initialized makes the next MoveNext start again from the first
        /// file.
        /// </summary>
        public void Close()
        {
            this.CloseFile();
            fileIndex = -1;
            initialized = false;
        }

        #endregion

        #region IEnumerable<T> Members

        public IEnumerator<T> GetEnumerator()
        {
            return new ZipReader<T>(this.fileList);
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return new ZipReader<T>(this.fileList);
        }
        #endregion

        #region IEnumerator<T> Members

        public T Current
        {
            get
            {
                return current;
            }
        }

        #endregion

        #region IEnumerator Members

        object System.Collections.IEnumerator.Current
        {
            get
            {
                return current;
            }
        }

        /// <summary>
        /// After OpenFile succeeds no entry is open, so the next pass fails GetNextValues and
        /// OpenEntry opens entry 0.
        /// </summary>
        public bool MoveNext()
        {
            this.Init();
            while (true)
            {
                if (GetNextValues())
                {
                    return true;
                }
                else if (this.OpenEntry())
                {
                    continue;
                }
                else if (this.OpenFile())
                {
                    continue;
                }

                return false;
            }
        }

        public void Reset()
        {
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            this.Close();
        }

        #endregion
    }
}
