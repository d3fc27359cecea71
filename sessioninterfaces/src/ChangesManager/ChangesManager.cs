/*
 * Serializes objects with BinaryFormatter into change files in a dump folder, can gzip-compress
 * them in place, and reads them back whether compressed or not. The save overloads build a path
 * from the dump folder and delegate to the full-path SaveChanges. The short ReadChanges does the
 * same for the full-path ReadChanges, which checks the gzip header through IsFileCompressed to
 * pick a decompressing or a plain stream. Separate helpers list the timestamps parsed from change
 * file names in a folder and filter them to a date range.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO.Compression;
using EllaVanLib;

namespace sessioninterfaces.ChangesManager
{   
    public class ChangesManager
    {
        #region Fields / constructors...

        private string _pathToDump = String.Empty;

        public const string CHANGES_EXTENSION = ".changes";
        private eSessionProvider _product_code;

        public ChangesManager(string pathtodump, eSessionProvider product_code)
        {
            _pathToDump = pathtodump;
            _product_code = product_code;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Deletes any existing archive, then streams the source into gzip in 4096-byte chunks. The
        /// using blocks dispose the gzip stream before the output file, so the compressed trailer
        /// is written before the file closes.
        /// </summary>
        public static void Compess(string source, string archive)
        {
            if (File.Exists(archive))
                File.Delete(archive);

            using (FileStream input = File.OpenRead(source))
            using (FileStream output = File.Create(archive))
            using (GZipStream gzipStream = new GZipStream(output, CompressionMode.Compress))
            {
                byte[] buffer = new byte[4096];
                int length;
                while ((length = input.Read(buffer, 0, buffer.Length)) != 0)
                {
                    gzipStream.Write(buffer, 0, length);
                }
            }
        }

        #region Save methods...
        /// <summary>
        /// Appends CHANGES_EXTENSION and never compresses; for example, dump_name "x" writes
        /// x.changes inside the dump folder.
        /// </summary>
        public string SaveChanges<T>(T changes, string dump_name)
        {
            return this.SaveChanges<T>(changes,
                Path.Combine(this._pathToDump, dump_name + CHANGES_EXTENSION),
                String.Empty,
                false);
        }

        /// <summary>
        /// Unlike the overload above, this one uses dump_name as given, without appending
        /// CHANGES_EXTENSION.
        /// </summary>
        public string SaveChanges<T>(T changes, string dump_name, bool arhive)
        {
            return this.SaveChanges<T>(changes,
                Path.Combine(this._pathToDump, dump_name),
                String.Empty,
                arhive);
        }

        /// <summary>
        /// fileName is the full path written. The whole object is serialized into memory first and
        /// then written in one call, which overwrites any existing file.
        /// </summary>
        public string SaveChanges<T>(T changes, string fileName, string CHANGES_EXTENSION, bool archive)
        {
            var formatter = new BinaryFormatter();
            var stream = new MemoryStream();
            formatter.Serialize(stream, changes);

            byte[] fileContents = stream.ToArray();            
            File.WriteAllBytes(fileName, fileContents);

            if (archive)
            {
                // Compression goes through a sibling file: x.changes is compressed to
                // x.changes.cmp, the raw file is deleted, and the archive is renamed back, so the
                // returned name holds compressed data.
                Compess(fileName, fileName + ".cmp");                
                File.Delete(fileName);
                File.Move(fileName + ".cmp", fileName);
            }

            return fileName;
        }
        #endregion

        #region Read methods
        public T ReadChanges<T>(string dump_name)
        {
            dump_name = Path.Combine(this._pathToDump, dump_name + CHANGES_EXTENSION);
            return this.ReadChanges<T>(dump_name, String.Empty);
        }

        /// <summary>
        /// dump_name is a full path here. A missing file returns default(T) at once, and any
        /// exception while checking, opening or deserializing is swallowed, so a missing file and a
        /// failed read both yield default(T).
        /// </summary>
        public T ReadChanges<T>(string dump_name, string CHANGES_EXTENSION)
        {
            T entries = default(T);
            try
            {
                string filename = dump_name;
                if (!File.Exists(filename))
                {
                    return default(T);
                }

                Stream decompressedStream = null;
                //2) Check if file is compressed
                bool fileIsGZip = IsFileCompressed(filename);
                // A gzip header selects a GZipStream over the file. The GZipStream owns the inner
                // FileStream, so closing it in finally also closes the file.
                if (fileIsGZip)
                {
                    Stream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
                    decompressedStream = new GZipStream(fileStream, CompressionMode.Decompress);
                }
                else
                {                    
                    decompressedStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
                }

                try
                {
                    var formatter = new BinaryFormatter();
                    // The binder is built from typeof(T) and set before Deserialize, so it applies
                    // to every type resolved from the stream.
                    formatter.Binder = new KnownTypesBinder(typeof(T));
                    entries = (T)formatter.Deserialize(decompressedStream);
                }
                catch
                {
                }
                finally
                {
                    decompressedStream.Close();
                }
            }
            catch
            {
            }
            return entries;

        }
        #endregion

        /// <summary>
        /// Get list of changes for specified date interval
        /// </summary>
        /// <param name="m_list">source list of changes</param>
        /// <param name="date1">date in the interval</param>
        /// <param name="date2">date in the interval</param>
        /// <returns>list of changes from m_list in the date range specified</returns>
        public List<DateTime> GetfromDatetoDateChanges(List<DateTime> m_list, DateTime date1, DateTime date2)
        {
            List<DateTime> listchanges = new List<DateTime>();
            foreach (DateTime item in m_list)
            {
                try
                {
                    // The range is open at date1 and closed at date2: an item equal to date1 is
                    // skipped and one equal to date2 is kept. If date1 is not earlier than date2,
                    // nothing matches.
                    if ((item > (DateTime)date1) && (item <= (DateTime)date2))
                    {
                        listchanges.Add(item);
                    }
                }
                catch (System.Exception)
                {
                }
            }
            return listchanges;
        }

        /// <summary>
        /// Get list of files in 2001-June-25.61.changesAdm format for specified folder
        /// </summary>
        /// <param name="pathToDump">foldet to look files</param>
        /// <param name="prod_ext"> Product extension (AD - StateInTime, Adm...) </param>
        /// <returns>List of changes</returns>
        public List<DateTime> GetAvailableChanges(string pathToDump, string prod_ext)
        {
            List<DateTime> listdt = new List<DateTime>();
            // The pattern is "*" plus the product extension plus CHANGES_EXTENSION; for example,
            // prod_ext "Adm" gives "*Adm.changes", searched only in the folder's top level.
            string[] files = Directory.GetFiles(pathToDump, "*" + GetChangesFileFullExt(prod_ext));
            foreach (var file in files)
            {
                try
                {
                    DateTime dt = AD_Utils.ParseDateTime(Path.GetFileName(file), GetChangesFileFullExt(prod_ext));
                    // Names that parse to DateTime.MinValue, or that throw, are skipped, so the
                    // list holds only files whose names yield a timestamp, in the order GetFiles
                    // returned them.
                    if (dt != DateTime.MinValue)
                        listdt.Add(dt);
                }
                catch (System.Exception)
                {
                }
            }
            return listdt;
        }        
        #region helper methods

        public string GetChangesFileFullExt(string extension)
        {
            return extension + CHANGES_EXTENSION;
        }
        public string ConstructChangesFileName(DateTime dt, string extension)
        {
            string sStateInTimeFileName = string.Empty;
                // Joins the AD_Utils.ConstructFileName result, ".Full" and the extension as given;
                // no CHANGES_EXTENSION is added.
                sStateInTimeFileName = AD_Utils.ConstructFileName(dt) +
                    ".Full" +
                    extension;            
            return sStateInTimeFileName;
        }


        /// <summary>
        /// Test if file is in GZip format
        /// </summary>
        /// <param name="filename">filename to test</param>
        /// <returns>true, if file is compressed</returns>
        public static bool IsFileCompressed(string filename)
        {
            // 0x1f 0x8b are the two gzip magic bytes. ReadByte returns -1 at end of file, so a
            // file shorter than two bytes, including an empty one, reports false.
            int[] gZipByteFirstFour = new int[2] { 0x1f, 0x8b };
            bool fileIsGZip = true;
            FileStream fileStream = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
            foreach (int byteValue in gZipByteFirstFour)
            {
                if (byteValue != fileStream.ReadByte())
                {
                    fileIsGZip = false;
                    break;
                }
            }
            fileStream.Close();
            return fileIsGZip;
        }
        #endregion

        #endregion
    }
}
