/*
 * Streams the text lines of one snapshot dump file. The file is opened lazily on the first Read,
 * and the decompressor depends on the file's declared type: GZip for per-machine dumps, or the
 * first entry of a Zip archive for full dumps. Close, Reset and Dispose release the streams and
 * clear the opened flag, so the next Read reopens the file from its first line.
 */
using System;
using System.IO;
using SCMLib.ServerSessions;
using Ellavan;
using ICSharpCode.SharpZipLib.Zip;

namespace SCMLib {
    public class SnapshotReader : SCMLib.EventAnalysis.Streams.InputConveyer<string>, IDisposable {
        private SystemSnapshotFile ssf;
        private string snapshotDir;
        private FileStream fs = null;
        private Stream zf = null;
        private StreamReader sr = null;
        private bool opened = false;

        public SnapshotReader(string snapshotDir, SystemSnapshotFile fssf) {
            this.snapshotDir = snapshotDir;
            this.ssf = fssf;
        }

        /// <summary>
        /// Does nothing once opened. The path joins the snapshot directory with the file's name and
        /// is opened read-only, while still letting other readers open it.
        /// </summary>
        private void Open() {
            if (opened)
                return;
            fs = new FileStream(Funcs.Combine(snapshotDir, ssf.FileName), FileMode.Open, FileAccess.Read, FileShare.Read);
            switch (ssf.FileType) {
                case DumpFileType.dumpPerMachine:
                    zf = new ICSharpCode.SharpZipLib.GZip.GZipInputStream(fs);
                    break;
                case DumpFileType.dumpAll:
                    zf = new ZipInputStream(fs);
                    (zf as ZipInputStream).GetNextEntry();
                    sr = new StreamReader(zf, Globals.EncodingDumpErrorFile);
                    break;
                default:
                    throw new ArgumentException(String.Format(Resources.UnknownFileType, ssf.FileType));
            }
            sr = new StreamReader(zf, Globals.EncodingDumpFile);
            opened = true;
        }

        private string ReadLine(StreamReader s) {
            return s.ReadLine();
        }

        /// <summary>
        /// Returns null once the decompressed text is exhausted, as StreamReader.ReadLine does.
        /// </summary>
        public string Read() {
            Open();
            return ReadLine(sr);
        }

        public void Reset() {
            Close();
        }

        public void Close() {
            Dispose();
        }

        public void Dispose() {
            Dispose(true);
        }

        /// <summary>
        /// The flag is cleared even when disposing is false, so Open still builds new streams on
        /// the next Read.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (disposing) {
                if (sr != null)
                    sr.Dispose();
                if (fs != null)
                    fs.Dispose();
                if (zf != null)
                    zf.Dispose();
            }
            opened = false;
        }
    }
}
