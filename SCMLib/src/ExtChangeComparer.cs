/*
 * Treats two ExtChange values as equal when their Change has the same change type, the same object
 * type compared case-sensitively, and the same object path ignoring case.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SCMLib;

internal sealed class ExtChangeComparer : IEqualityComparer<ExtChange>
{
    public System.Boolean Equals(ExtChange x, ExtChange y)
    {
        // A null on either side, including both, counts as unequal.
        if (object.ReferenceEquals(x, null)
            || object.ReferenceEquals(y, null))
            return false;

        return (x.Change.ctChangeType == y.Change.ctChangeType)
            && StringComparer.Ordinal.Equals(x.Change.strObjectType, y.Change.strObjectType)
            && StringComparer.OrdinalIgnoreCase.Equals(x.Change.strObjectPath, y.Change.strObjectPath);
    }

    public int GetHashCode(ExtChange x)
    {
        // Uses the same comparers as Equals, so paths differing only in case hash alike.
        return x.Change.ctChangeType.GetHashCode()
            ^ StringComparer.Ordinal.GetHashCode(x.Change.strObjectType)
            ^ StringComparer.OrdinalIgnoreCase.GetHashCode(x.Change.strObjectPath);
    }
}
