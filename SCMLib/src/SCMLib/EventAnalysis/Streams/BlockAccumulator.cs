/*
 * Stores serializable items in a zip file in which each WriteRange call becomes its own numbered
 * entry, so items written together can be read back as a block. The file is created lazily,
 * entries are named 0, 1, 2 and so on, and Close finishes the archive.
 */
using System;
using System.Collections.Generic;

namespace SCMLib.EventAnalysis.Streams
{
	using ICSharpCode.SharpZipLib.Zip;

	using EllaVanLib.DataBase.SC;
	using System.IO;
    using System.Runtime.Serialization.Formatters.Binary;

    public class BlockAccumulator<T> : IAccumulator<T> {
		FileStream fStream;
		ZipOutputStream zStream;
		BinaryFormatter bf = new BinaryFormatter();
		bool inited;
		string fileName;
		int count;

		/// <summary>
		/// Name of the next entry; Reset does not clear it, so numbering carries on after a reset.
		/// </summary>
		uint blockCounter = 0;

		public BlockAccumulator(string fullFileName) {
			this.fileName = fullFileName;
		}

		#region IAccumulator<T> Members

		public void Init() {
			if (!inited) {
				fStream = new FileStream(fileName, FileMode.Create);
				zStream = new ZipOutputStream(fStream);
                zStream.UseZip64 = UseZip64.Off;
						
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

		public void Flush() {
			if (!inited) Init();
		}

		/// <summary>
		/// Example: WriteRange with three items and then Write with one gives entry 0 holding three
		/// objects and entry 1 holding one, and count becomes 4. An empty list still adds an empty
		/// entry.
		/// </summary>
		public void WriteRange(IEnumerable<T> list) {
			if (!inited) Init();

            String s = blockCounter.ToString();
            ZipEntry ze = new ZipEntry(ICSharpCode.SharpZipLib.Zip.ZipEntry.CleanName(s));
            zStream.PutNextEntry(ze);
            blockCounter++;

            foreach (T t in list) {
				bf.Serialize(zStream, t);
				count++;
			}

			zStream.CloseEntry();
		}

		/// <summary>
		/// Each single Write makes a whole entry, so batching through WriteRange avoids one entry
		/// per item.
		/// </summary>
		public void Write(T t) {
            List<T> list = new List<T>();
            list.Add(t);
            WriteRange(list);
		}

		#endregion

		#region IDisposable Members

		public void Dispose() {
			Close();
		}
		#endregion

		#region Closable Members

		/// <summary>
		/// WriteRange already closed every entry, so only the archive is finished here.
		/// </summary>
		public void Close() {
			Flush();

			if (zStream != null) {
				zStream.Finish();
				zStream.Flush();
				zStream = null;
			}

			if(fStream != null)
				fStream.Close();
		}
		#endregion

		#region IAccumulator<T> Members


		public void Reset() {
			Close();
			inited = false;
			Init();
		}

		#endregion
	}
}
