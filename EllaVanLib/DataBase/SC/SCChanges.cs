using System;
using System.Collections;

namespace EllaVanLib.DataBase.SC
{
    /// <summary>
    /// The changes found on one server between two snapshots, with the counts of
    /// added, removed and modified objects.
    /// </summary>
    [Serializable]
    public class SCChanges
    {
        /// <summary>The changes, of type <see cref="SCChangeElem"/>.</summary>
        public ArrayList changes = new ArrayList();

        public string strServerName;

        /// <summary>Time of the snapshot the changes lead to.</summary>
        public DateTime dt = DateTime.MinValue;

        /// <summary>Time of the first snapshot; MinValue when no earlier snapshot was found.</summary>
        public DateTime dt_First_Snapshot = DateTime.MinValue;

        public int added;
        public int removed;
        public int modified;

        public SCChanges()
        {
        }

        public SCChanges(string serverName)
        {
            strServerName = serverName;
        }
    }
}
