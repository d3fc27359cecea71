/*
 * Holds the zipped binary stores for change objects and the gzip line reader and writer for text
 * event files. Accumulator<T> and AccumulatorScObj create their file lazily, open one zip entry
 * named by the current UTC time, and append each object to it with BinaryFormatter while counting
 * writes. AdevtReader treats a list of gzip files as one sequence of UTF-8 lines and moves to the
 * next file when one runs out. AdevtWriter writes lines to a single gzip file.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SCMLib.EventAnalysis.Streams
{
	using ICSharpCode.SharpZipLib.Zip;

	using EllaVanLib.DataBase.SC;
	using System.IO;
    using System.Runtime.Serialization.Formatters.Binary;

    /// <summary>
    /// Writes every item into one zip entry; the file is created, overwriting any existing one, by
    /// Init rather than by the constructor.
    /// </summary>
    public class Accumulator<T> : IAccumulator<T> {
		FileStream fStream;
		ZipOutputStream zStream;
		BinaryFormatter bf = new BinaryFormatter();
		bool inited;
		string fileName;
		int count;

		public Accumulator(string fullFileName) {
			this.fileName = fullFileName;
		}

		#region IAccumulator<T> Members

		/// <summary>
		/// Does nothing once inited is set. The entry name is the UTC time with milliseconds, so
		/// each file gets one entry. Zip64 is off, so the archive stays within classic zip size
		/// limits.
		/// </summary>
		public void Init() {
			if (!inited) {
				fStream = new FileStream(fileName, FileMode.Create);
				zStream = new ZipOutputStream(fStream);
                zStream.UseZip64 = UseZip64.Off;
                
				String s = SCMLib.SCSnapFunctions.GetUnifiedDateWithMs(DateTime.UtcNow);
				ZipEntry ze = new ZipEntry(ICSharpCode.SharpZipLib.Zip.ZipEntry.CleanName(s));
				zStream.PutNextEntry(ze);
						
				inited = true;
			}
		}

		public String FileName {
			get { return System.IO.Path.GetFileName(FullFileName); }
		}

		public String FullFileName {
			get { return fileName; }
		}

		public int Count {
			get { return count; }
		}
		#endregion

		#region OutputConveyer<T> Members

		/// <summary>
		/// Has nothing to push; it only makes sure the file exists, so closing an unused
		/// accumulator still leaves an empty archive.
		/// </summary>
		public void Flush() {
			if (!inited) Init();
		}

		public void WriteRange(IEnumerable<T> list) {
			foreach(T t in list) {
				Write(t);
			}
		}

		public void Write(T t) {
			if(!inited)
				Init();

			// Items are serialized back to back with no length prefix, so a reader must
			// deserialize them in sequence, and T must be serializable for BinaryFormatter.
			bf.Serialize(zStream, t);
			count++;
		}
		#endregion

		#region IDisposable Members

		public void Dispose() {
			Close();
		}
		#endregion

		#region Closable Members

		/// <summary>
		/// The entry is closed and the archive finished before flushing, so the zip directory gets
		/// written. zStream is cleared so a second Close skips this block, while fStream keeps its
		/// reference.
		/// </summary>
		public void Close() {
			Flush();

			if (zStream != null) {
                zStream.CloseEntry();
				zStream.Finish();
				zStream.Flush();
				zStream = null;
			}

			if(fStream != null)
				fStream.Close();
		}
		#endregion

		#region IAccumulator<T> Members


		/// <summary>
		/// Reopens the same path with FileMode.Create and discards earlier content; count is not
		/// reset, so Count still includes writes made before the reset.
		/// </summary>
		public void Reset() {
			Close();
			inited = false;
			Init();
		}

		#endregion
	}

	/// <summary>
	/// Same file layout as Accumulator&lt;T&gt;, fixed to SCChangeElem, with the write total
	/// exposed as ChangesCount and mirrored by Count.
	/// </summary>
	public class AccumulatorScObj : IAccumulator<SCChangeElem> {
		FileStream fStream;
		ZipOutputStream zStream;
		BinaryFormatter bf = new BinaryFormatter();
		bool inited;
		string fileName;
		int changesCount;

		public AccumulatorScObj(string fullFileName) {
			this.fileName = fullFileName;
		}

		#region IAccumulator<T> Members

		public void Init() {
			if (!inited) {
				fStream = new FileStream(fileName, FileMode.Create);
				zStream = new ZipOutputStream(fStream);
                zStream.UseZip64 = UseZip64.Off;
                
				String s = SCMLib.SCSnapFunctions.GetUnifiedDateWithMs(DateTime.UtcNow);
				ZipEntry ze = new ZipEntry(ICSharpCode.SharpZipLib.Zip.ZipEntry.CleanName(s));
				zStream.PutNextEntry(ze);
						
				inited = true;
			}
		}

		public String FileName {
			get { return System.IO.Path.GetFileName(FullFileName); }
		}

		public String FullFileName {
			get { return fileName; }
		}

		public int ChangesCount {
			get { return changesCount; }
		}
		#endregion

		#region OutputConveyer<T> Members

		public void Flush() {
			if (!inited) Init();
		}

		public void WriteRange(IEnumerable<SCChangeElem> changesList) {
			foreach (SCChangeElem fsce in changesList) {
				Write(fsce);
			}
		}

		public void Write(SCChangeElem fsce) {
			if (!inited)
				Init();

			bf.Serialize(zStream, fsce);
			changesCount++;
		}
		#endregion

		#region IDisposable Members

		public void Dispose() {
			Close();
		}
		#endregion

		#region Closable Members

		public void Close() {
			Flush();

			if (zStream != null) {
				zStream.CloseEntry();
				zStream.Finish();
				zStream.Flush();
				zStream = null;
			}

			if (fStream != null)
				fStream.Close();
		}
		#endregion

		#region IAccumulator<T> Members

		public int Count {
			get { return ChangesCount;  }
		}

		/// <summary>
		/// As in Accumulator&lt;T&gt;, the file is truncated but changesCount keeps its value.
		/// </summary>
		public void Reset() {
			Close();
			inited = false;
			Init();
		}

		#endregion
	}

    /// <summary>
    /// Reads lines from gzip-compressed UTF-8 files in list order. It is its own enumerator and
    /// also an enumerable that hands out fresh readers over the same file list.
    /// </summary>
    public class AdevtReader : System.Collections.Generic.IEnumerable<String>, IReader<String> {
        FileStream fs;
        ICSharpCode.SharpZipLib.GZip.GZipInputStream gzipStream;
        StreamReader sr;
        string curFileName;
        string item;
        List<String> files = new List<string>();
        /// <summary>
        /// -1 means no file has been opened yet; NextFile(int) increments it on each attempt to
        /// open a file.
        /// </summary>
        int fileIndex = -1;
        bool inited = false;

        public AdevtReader(string fileName) {
            files.Add(fileName);
        }

        public AdevtReader(List<string> fileList) {
            files.AddRange(fileList);
        }

        void Init() {
            if (!inited) {
                if(files.Count > 0) { 
                    NextFile(0);
                }
                inited = true;
            }
        }

        /// <summary>
        /// Returns how many of count lines were added. An exception from ReadLine is swallowed and
        /// treated like end of file, so a damaged file ends early instead of stopping the
        /// enumeration.
        /// </summary>
        int Read(StreamReader sr, List<String> list, int count) {
            for (int j = 0; j < count; j++) {
                String line = null;
                try {
                    line = sr.ReadLine();
                }
                catch (System.Exception e) { }

                if (line != null) {
                    list.Add(line);
                }
                else {
                    return j;
                }
            }
            return count;
        }

        /// <summary>
        /// Fills list across file boundaries: if the current file yields fewer than count lines, it
        /// advances and recurses for the rest. Example: count 1 with file A exhausted and B holding
        /// lines gives 0 from A plus 1 from B, so it returns 1.
        /// </summary>
        int Read(List<String> list, int count) {
            if (curFileName == null  && !NextFile()) return 0;
            int i = Read(sr, list, count);
            if(i < count && NextFile()) {
                return i + Read(list, count-i);
            }
            return i;
        }

        /// <summary>
        /// Opens files[index] as gzip text and makes it current; the size is only traced. If
        /// opening fails it returns false with no file current, yet fileIndex has already advanced.
        /// </summary>
        bool NextFile(int index) {
            fileIndex++;

            String fileName = files[index];
            long length = 0;
            try {
                length = new System.IO.FileInfo(fileName).Length;
                Tracer.TraceFormatInfo("File: {0}. Size: {1} bytes", fileName, length);
            }
            catch (System.Exception e) {
                Tracer.TraceFormatInfo("File '{0}' size calculation error. ({1})", fileName, e);
            }

            try {
                fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                gzipStream = new ICSharpCode.SharpZipLib.GZip.GZipInputStream( fs );
                sr = new StreamReader(gzipStream, Encoding.UTF8);
            }
            catch (System.Exception e) {
                Tracer.TraceFormatInfo("Error in creating stream for file ({0}). ({1})", fileName, e);
                return false;
            }
            curFileName = fileName;
            return true;
        }

        /// <summary>
        /// Closes the current file and opens the one after fileIndex; returns false when no files
        /// remain or the open fails, which ends reading.
        /// </summary>
        bool NextFile() {
            int i = fileIndex;
            CloseReading();
            if (i < files.Count - 1) {
                if (!NextFile(i + 1)) return false;
                curFileName = files[fileIndex];
                return true;
            }
            return false;
        }

        void CloseReading() {
            curFileName = null;
            if(gzipStream != null)
                gzipStream.Close();
            if (fs != null)
                fs.Close();
        }

        #region IReader<String> Members

        public String Current {
            get { return item; }
        }

        #endregion

        #region IDisposable Members

        public void Dispose() {
            CloseReading();
        }

        #endregion

        #region IEnumerator Members

        object System.Collections.IEnumerator.Current {
            get { return item; }
        }

        /// <summary>
        /// Reads one line per call; the first call opens the first file.
        /// </summary>
        public bool MoveNext() {
            Init();

            List<string> l = new List<string>();
            int ret = Read(l, 1);
            if (ret != 0) { 
                item = l[0];
                return true;
            }
            return false;
        }

        /// <summary>
        /// Closes the open file and rewinds the state, so the next MoveNext starts again from the
        /// first file.
        /// </summary>
        public void Reset() {
            CloseReading();

            fileIndex = -1;
            inited = false;
        }

        #endregion

        #region IEnumerable<string> Members

        /// <summary>
        /// Each enumeration gets a new reader with its own streams, so enumerations do not share a
        /// position.
        /// </summary>
        public System.Collections.Generic.IEnumerator<string> GetEnumerator() {
            return new AdevtReader(files);
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return new AdevtReader(files);
        }

        #endregion
    }

    /// <summary>
    /// Writes text lines into one gzip-compressed UTF-8 file created on the first Write.
    /// </summary>
    public class AdevtWriter : OutputConveyer<string> {
        FileStream fs;
        ICSharpCode.SharpZipLib.GZip.GZipOutputStream gzipStream;
        StreamWriter sw;
        string fileName;

        bool inited = false;

        /// <summary>
        /// Creates or overwrites the file; if opening fails the error is only traced and inited is
        /// still set, so no retry follows.
        /// </summary>
        void Init() {
            if (!inited) {
                try {
                    fs = new FileStream(fileName, FileMode.Create, FileAccess.Write);
                    gzipStream = new ICSharpCode.SharpZipLib.GZip.GZipOutputStream(fs);
                    sw = new StreamWriter( gzipStream, Encoding.UTF8 );
                }
                catch (System.Exception e) {
                    Tracer.TraceFormatInfo("Error in creating stream for file ({0}). ({1})", fileName, e);
                }

                inited = true;
            }
        }

        /// <summary>
        /// Flushes the writer before finishing the gzip stream so buffered text reaches the
        /// compressed output; clearing inited makes a later Write reopen and overwrite the file.
        /// </summary>
        void CloseWriting() {
            if (!inited)
                return;
            Flush();
            if (gzipStream != null) {
                gzipStream.Finish();
                gzipStream.Close();
            }

            if (fs != null)
                fs.Close();

            inited = false;
        }

        public AdevtWriter(String fileName) {
            this.fileName = fileName;
        }

        #region OutputConveyer<String> Members

        /// <summary>
        /// The only member that finishes and closes the file.
        /// </summary>
        public void Reset() {
            CloseWriting();
        }

        public void Write(String t) {
            Init();
            sw.WriteLine(t);
        }

        public void Flush() {
            if (inited)
                sw.Flush();
        }

        #endregion
    }
}
