/*
 * Gives a readable path for an event file that may be gzip-compressed. BeginUsing checks the
 * file's first two bytes and, if it is compressed, unpacks it into a temporary copy and switches
 * the stored path to that copy. StopUsing deletes the copy and clears the path, and the finalizer
 * calls StopUsing if the caller did not. Calls go BeginUsing, then StopUsing; after that the
 * stored path is empty, so a later BeginUsing would try to open an empty path and throw.
 */
using System;
using System.IO;

namespace RepositoryLib {
    public class CompressedFile {
        private string File_name;
        /// <summary>
        /// True only while File_name points to a copy this object created, so StopUsing never
        /// deletes the caller's original file.
        /// </summary>
        private bool Is_compressed_stored;

        public CompressedFile(string filename) {
            File_name = filename;
            Is_compressed_stored = false;
        }

        ~CompressedFile() {
            StopUsing();
        }

        #region Public Members

        public string BeginUsing(string f_name) {
            bool State;

            State = IsFileCompressed(File_name);
            if (State) {
                string NewName;

                NewName = Path.GetTempFileName();
                if (!string.IsNullOrEmpty(f_name))
                    NewName = f_name;
                if (File.Exists(NewName))
                    File.Delete(NewName);

                using (FileStream FileToDecompress = File.OpenRead(File_name)) {
                    using (FileStream NewState = File.Create(NewName)) {
                        System.IO.Compression.GZipStream Decompress = new System.IO.Compression.GZipStream(FileToDecompress, System.IO.Compression.CompressionMode.Decompress);
                        byte[] Buffer;
                        int Count;

                        // Reads in 4096-byte chunks until Read returns 0; that last pass writes
                        // zero bytes.
                        do {
                            Buffer = new byte[4096];
                            Count = Decompress.Read(Buffer, 0, Buffer.Length);
                            NewState.Write(Buffer, 0, Count);
                        } while (Count > 0);
                    }
                }

                // Later calls use the copy, so a second BeginUsing finds it uncompressed and
                // returns the same path.
                File_name = NewName;
                Is_compressed_stored = State;
            }
            return File_name;
        }

        public string BeginUsing() {
            return BeginUsing(string.Empty);
        }


        public void StopUsing() {
            if (Is_compressed_stored) {
                File.Delete(File_name);
                Is_compressed_stored = false;
            }
            File_name = string.Empty;
        }

        #endregion

        #region Static Public Members

        public static bool IsFileCompressed(string filename) {
            int[] CompressSignature = new int[] { 0x1F, 0x8B };
            bool Passed = true;

            FileStream FileToCheck = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
            foreach (int Element in CompressSignature) {
                // ReadByte returns -1 at end of file, so a file shorter than two bytes is reported
                // as not compressed.
                if (Element != FileToCheck.ReadByte()) {
                    Passed = false;
                    break;
                }
            }
            FileToCheck.Close();
            return Passed;
        }



        #endregion
    }
}
