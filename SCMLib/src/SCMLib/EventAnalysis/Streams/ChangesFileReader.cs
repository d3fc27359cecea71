/*
 * Reads SCChangeElem items in order across a list of change files, opening one file at a time and
 * chaining the per-file readers into one sequence. NextFile closes the current reader, advances
 * currentIndex and opens a RawChangeReader for the raw types or a ZipReader for zip files; any
 * other type is traced and skipped. MoveNext calls Init on first use, then pulls from the current
 * reader and moves to the next file whenever that reader is exhausted. GetEnumerator returns a new
 * reader over the same list, so each enumeration starts again from the first file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.Zip;
using EllaVanLib.DataBase.AD;
using EllaVanLib.DataBase.SC;
using SCMLib.ServerSessions;
using SCMLib.Event;


namespace SCMLib.EventAnalysis.Streams
{
	public class ChangesFileReader : IReader<SCChangeElem>
	{
		private ChangesFile currentFile;
		private bool ready = false;
		private SCChangeElem current = null;
		private int currentIndex = -1;
		private IReader<SCChangeElem> currentReader;
		private String storeDir;

		private List<ChangesFile> fileList = new List<ChangesFile>();

		public ChangesFileReader(ChangesFile fileName, string storeDir)
		{

			fileList.Add(fileName);
			this.storeDir = storeDir;
		}

		public ChangesFileReader(List<ChangesFile> fileList, string storeDir)
		{
			this.fileList.AddRange(fileList);
			this.storeDir = storeDir;
		}

		public void Init()
		{
			if (ready)
				return;
			NextFile();
			ready = true;
		}


		/// <summary>
		/// Returns false at the end of the list, and also when the next entry is null, so a null
		/// entry ends the current MoveNext even if later files follow.
		/// </summary>
		private bool NextFile()
		{
			CloseCurrentFile();
			if (currentIndex + 1 < fileList.Count)
			{
				currentIndex ++;
				currentFile = fileList[currentIndex];
				if (currentFile == null)
					return false;
			}
			else
				return false;

			string filename = Funcs.Combine(storeDir, currentFile.FileName);
			int ft = currentFile.FileType;
			if (ft == (int)ChangesFile.EType.RAW_1 || ft == (int)ChangesFile.EType.RAW)
			{
				// The raw reader receives the store directory and the file descriptor, while the
				// zip reader below gets the combined path.
				currentReader = new RawChangeReader(storeDir, currentFile);
			}
			else if (ft == (int)ChangesFile.EType.ZIP)
			{
				currentReader = new ZipReader<SCChangeElem>(filename);

			}
			else
			{
				Tracer.TraceFormatInfo(
						"change file type {0} not supported",
						currentFile.FileType);
				// Recursion moves on to the following entry, so several unsupported files in a row
				// are skipped in one call.
				return NextFile();
			}

			return true;
		}


		private void CloseCurrentFile()
		{
			currentFile = null;
			if (null != currentReader)
				currentReader.Dispose();
			currentReader = null;
		}


		public IEnumerator<SCChangeElem> GetEnumerator()
		{
			return new ChangesFileReader(fileList, storeDir);
		}

		System.Collections.IEnumerator IEnumerable.GetEnumerator()
		{
			return new ChangesFileReader(fileList, storeDir);
		}

		public SCChangeElem Current
		{
			get { return current; }
		}


		object System.Collections.IEnumerator.Current
		{
			get { return current; }
		}

		public bool MoveNext()
		{
			Init();
			while (true)
			{
				// Loops so that empty files are passed over: each exhausted or missing reader
				// leads to NextFile until one yields an element or the list ends.
				if (null == currentReader || !currentReader.MoveNext())
				{
					if (NextFile())
						continue;
					return false;
				}
				break;
			}

			current = currentReader.Current;
			return true;
		}

		public void Reset()
		{
		}

		/// <summary>
		/// Rewinds to before the first file and clears ready, so the next MoveNext reopens the list
		/// from the start; Reset itself does nothing.
		/// </summary>
		public void Close(){
			CloseCurrentFile();
			currentIndex = -1;
			ready = false;
			
		}

		#region IDisposable Members

		/// <summary>
		/// Releases only the open file reader and keeps currentIndex, unlike Close.
		/// </summary>
		public void Dispose()
		{
			CloseCurrentFile();
		}

		#endregion
	}
}
