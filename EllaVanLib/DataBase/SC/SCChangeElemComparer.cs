using System;
using System.Collections;
using System.Collections.Generic;

namespace EllaVanLib.DataBase.SC
{
    /// <summary>
    /// Orders changes by object type, then object path (case-insensitive), then kind of change.
    /// </summary>
    public class SCChangeElemComparer : IComparer, IComparer<SCChangeElem>
    {
        public int Compare(SCChangeElem x, SCChangeElem y)
        {
            if (ReferenceEquals(x, y)) return 0;
            if (x == null) return -1;
            if (y == null) return 1;
            int c = StringComparer.OrdinalIgnoreCase.Compare(x.strObjectType, y.strObjectType);
            if (c == 0)
                c = StringComparer.OrdinalIgnoreCase.Compare(x.strObjectPath, y.strObjectPath);
            if (c == 0)
                c = ((int)x.ctChangeType).CompareTo((int)y.ctChangeType);
            return c;
        }

        public int Compare(object x, object y)
        {
            return Compare(x as SCChangeElem, y as SCChangeElem);
        }
    }
}
