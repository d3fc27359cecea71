/*
 * Reads a stored changes file one change at a time. The first MoveNext opens the file for shared
 * reading. Each later call deserializes the next change until the stream position reaches its
 * length. GetEnumerator gives a fresh reader on the same file, so each foreach is an independent
 * pass from the start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using EllaVanLib.DataBase.SC;
using SCMLib.ServerSessions;

namespace SCMLib.EventAnalysis.Streams
{
    /// <summary>
    /// Reads a changes file of the older, uncompressed kinds (<see cref="ChangesFile.EType.RAW"/>,
    /// <see cref="ChangesFile.EType.RAW_1"/>): the changes binary-serialized one after another.
    /// </summary>
    public class RawChangeReader : IReader<SCChangeElem>
    {
        private readonly string storeDir;
        private readonly ChangesFile file;
        private FileStream fs;
        private readonly BinaryFormatter bf = new BinaryFormatter { Binder = new sessioninterfaces.ChangesManager.KnownTypesBinder() };
        private SCChangeElem current;

        public RawChangeReader(string storeDir, ChangesFile file)
        {
            this.storeDir = storeDir;
            this.file = file;
        }

        public SCChangeElem Current
        {
            get { return current; }
        }

        object IEnumerator.Current
        {
            get { return current; }
        }

        public bool MoveNext()
        {
            if (fs == null)
                fs = new FileStream(Funcs.Combine(storeDir, file.FileName), FileMode.Open, FileAccess.Read, FileShare.Read);

            // An empty file returns false on the first call, and Current stays null.
            if (fs.Position >= fs.Length)
                return false;

            current = (SCChangeElem)bf.Deserialize(fs);
            return true;
        }

        /// <summary>
        /// Disposing drops the stream and Current, so the next MoveNext reopens the file at its
        /// start.
        /// </summary>
        public void Reset()
        {
            Dispose();
        }

        public void Dispose()
        {
            if (fs != null)
                fs.Dispose();
            fs = null;
            current = null;
        }

        /// <summary>
        /// The new reader has its own stream, so its enumeration does not move this reader's
        /// position.
        /// </summary>
        public IEnumerator<SCChangeElem> GetEnumerator()
        {
            return new RawChangeReader(storeDir, file);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
