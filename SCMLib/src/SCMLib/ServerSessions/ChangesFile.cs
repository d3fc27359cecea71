/*
 * Describes one changes file kept with a server session: its name, which on-disk format it uses
 * (see EType), and how many changes it holds. Instances are either built directly or taken from a
 * finished Accumulator, and are marked Serializable.
 */
using System;
using SCMLib.EventAnalysis.Streams;
using EllaVanLib.DataBase.SC;

namespace SCMLib.ServerSessions
{
    [Serializable]
    public class ChangesFile
    {
        public const int V0 = 0;
        public const int V1 = 1;
        public const int V2 = 2;

        /// <summary>
        /// Kinds of changes file (the values of FileType): the changes binary-serialized one
        /// after another (RAW, RAW_1), or in one entry of a zip archive (ZIP).
        /// </summary>
        public enum EType
        {
            RAW = V0,
            RAW_1 = V1,
            ZIP = V2
        }

        private string fileName;

        /// <summary>
        /// Starts as V2 (ZIP), so the parameterless constructor yields a ZIP-type entry.
        /// </summary>
        private int fileType = V2;

        /// <summary>
        /// Stays -1 unless a count is given to a constructor or through ChangesCount.
        /// </summary>
        private int changesCount = -1;

        #region Construcors

        public ChangesFile()
        {
        }

        public ChangesFile(string fileName, int type)
        {
            this.fileName = fileName;
            this.fileType = type;
        }

        public ChangesFile(string fileName, int type, int changesCount)
        {
            this.fileName = fileName;
            this.fileType = type;
            this.changesCount = changesCount;
        }

        /// <summary>
        /// Always records V2 (ZIP), whatever the accumulator wrote, and takes its name and count as
        /// they are when this runs.
        /// </summary>
        public ChangesFile(Accumulator<SCChangeElem> accum)
        {
            this.fileName = accum.FileName;
            this.fileType = V2;
            this.changesCount = accum.Count;
        }

        #endregion

        #region Accessors

        public int FileType
        {
            get { return fileType; }
            set { fileType = value; }
        }

        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        public int ChangesCount
        {
            get { return changesCount; }
            set { changesCount = value; }
        }

        #endregion
    }


}
