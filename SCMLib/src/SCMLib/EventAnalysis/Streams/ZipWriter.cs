/*
 * Streams objects of type T into a zip archive that holds a single entry, turning each object into
 * bytes with the delegate given to the constructor. The file and the entry are opened lazily on
 * the first Write, Flush or Init. Close finishes the entry and the archive, and Reset closes the
 * current archive and starts a new one at the same path. Count tracks how many objects have been
 * written.
 */
using System;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.Zip;
using System.IO;
using EllaVanLib; 

namespace SCMLib.EventAnalysis.Streams
{
    public class ZipWriter<T> : IAccumulator<T>, OutputConveyer<T>, IDisposable
    {
        FileStream fs;
        ZipOutputStream zip;
        bool initialized = false;
        /// <summary>
        /// Caller-supplied serializer; its bytes are written back to back with no separator or
        /// length prefix.
        /// </summary>
        ToByteArray getByteArr;
        
        string fullFileName;

        int count=0;
        
        public delegate byte[] ToByteArray(T obj);
        public ZipWriter(string fullFileName, ToByteArray tba )
        {
            this.fullFileName = fullFileName;
            this.getByteArr = tba;
        }
        public void Init()
        {
            if (!initialized)
            {
                // FileMode.Create replaces any existing file at this path.
                fs = new FileStream(fullFileName, FileMode.Create);
                zip = new ZipOutputStream(fs);
                zip.UseZip64 = ICSharpCode.SharpZipLib.Zip.UseZip64.Off;
                string fileName = Path.GetFileName(fullFileName);
                // The single entry takes the archive's own file name, so C:\logs\a.dat yields an
                // entry named a.dat.
                ZipEntry entry = new ZipEntry(ZipEntry.CleanName(fileName));
                
                zip.PutNextEntry(entry);
                initialized = true;
            }
        }
        public string FileName
        {
            get
            {
                string res = Path.GetFileName(FullFileName);
                return res;
            }
        }
        public string FullFileName
        {
            get
            {
                return fullFileName;
            }
        }
        public int Count
        {
            get
            {
                return count;
            }
        }
        public void Flush()
        {
            if(!initialized)
                Init();
        }

        public void WriteRange(IEnumerable<T> list)
        {
            foreach (T t in list)
            {
                Write(t);
            }
        }

        public void Write(T t)
        {
            if (!initialized)
                Init();
            byte[] bobj = getByteArr(t);
            zip.Write(bobj,0,bobj.Length);
            count++;
        }

        public void Dispose()
        {
            Close();
        }
        public void Close()
        {
            // Flush opens the archive if nothing was written, so closing an unused writer still
            // leaves a file with one empty entry.
            Flush();
            if (zip != null)
            {
                zip.CloseEntry();
                zip.Finish();
                zip.Flush();
                zip = null;
            }
            if (fs!=null)
            {
                fs.Close();
            }
        }

        public void Reset()
        {
            Close();
            initialized = false;
            Init();
        }
    }
}
