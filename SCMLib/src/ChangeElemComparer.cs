/*
 * Lets hash-based collections treat two SCChangeElem values as the same change when their change
 * types are equal and their object paths match, ignoring case.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Web;

using SCMLib;
using SCMLib.DataCollecting;
using EllaVanLib;
using EllaVanLib.DataBase.SC;

sealed class ChangeElemComparer : IEqualityComparer<SCChangeElem>
{
    public bool Equals(SCChangeElem x, SCChangeElem y)
    {
        if (x.ctChangeType == y.ctChangeType)
        {
            return string.Equals(x.strObjectPath, y.strObjectPath, StringComparison.OrdinalIgnoreCase);
        }
        return false;
    }

    public int GetHashCode(SCChangeElem obj)
    {
        // The path is hashed case-insensitively, matching Equals, so elements that compare equal
        // also get equal hashes.
        return StringComparer.OrdinalIgnoreCase.GetHashCode(obj.strObjectPath) ^ obj.ctChangeType.GetHashCode();
    }
}
