using System;
using System.Collections;
using System.Collections.Generic;

namespace EllaVanLib.DataBase.SC
{
    /// <summary>
    /// One changed configuration object of a server: its path and type, the kind of
    /// change, the changed properties (<see cref="SCChangeDetails"/>) and who changed it when.
    /// Written to and read from changes files by binary serialization.
    /// </summary>
    [Serializable]
    public class SCChangeElem
    {
        /// <summary>Who changed the object (user name) -> when (DateTime).</summary>
        public Hashtable hWhoChanged = new Hashtable();

        /// <summary>SID -> user name of those who changed the object.</summary>
        public Hashtable hWhoSidName = new Hashtable();

        public string strObjectPath;
        public string strObjectType;
        public ChangeType ctChangeType;

        /// <summary>When the object was last changed (UTC).</summary>
        public DateTime when = DateTime.MinValue;

        /// <summary>The changed properties, of type <see cref="SCChangeDetails"/>.</summary>
        public ArrayList arrDetails = new ArrayList();

        /// <summary>How the values of the object's properties are to be read.</summary>
        public WMISCMValueType MultuValue;

        /// <summary>The audit categories the object falls under; null when it is not audited.</summary>
        public object Audit;

        /// <summary>When the object was changed as the snapshot tells it (a time text), or null.</summary>
        public string WhenChanged;

        /// <summary>The time of the earlier snapshot (seconds since 1970, UTC): events attributed to the change are later.</summary>
        public int ww_timespamp;

        public SCChangeElem()
        {
        }

        /// <summary>
        /// The users who changed the object, in the order of the time of their change, joined by ", ".
        /// Empty when nobody is known.
        /// </summary>
        public string GetWhoChangedString()
        {
            if (hWhoChanged == null || hWhoChanged.Count == 0)
                return string.Empty;

            List<string> users = new List<string>();
            foreach (object key in hWhoChanged.Keys)
                users.Add(Convert.ToString(key));

            users.Sort(delegate(string a, string b)
            {
                int c = Comparer.Default.Compare(hWhoChanged[a], hWhoChanged[b]);
                return c != 0 ? c : string.CompareOrdinal(a, b);
            });
            return string.Join(", ", users.ToArray());
        }

        public override string ToString()
        {
            return string.Format("{0} {1} [{2}] {3}", ctChangeType, strObjectPath, strObjectType, GetWhoChangedString());
        }
    }
}
