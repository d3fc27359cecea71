/*
 * Decides which change elements count as the same Create or Remove change. Two elements are equal
 * when both have the same change type, that type is Create or Remove, the object types match
 * ordinally and the paths match ignoring case. Null is never equal; the same reference is always
 * equal, even for Modify. An exception thrown while comparing counts as not equal.
 */
using EllaVanLib.DataBase;
using EllaVanLib.DataBase.SC;
using System;
using System.Collections;
using System.Collections.Generic;

namespace SCMLib.EventAnalysis.Filters
{
    public class AddOrRemoveComparer : IEqualityComparer<SCChangeElem>
    {
        public bool Equals(SCChangeElem x, SCChangeElem y)
        {
            if (x == null || y == null)
            {
                return false;
            }
            else if (object.ReferenceEquals(x,y))
            {
                return true;
            }
            else
            {
                try
                {
                    if ((x.ctChangeType != ChangeType.Create && x.ctChangeType != ChangeType.Remove)
                        || x.ctChangeType != y.ctChangeType
                        || !string.Equals(x.strObjectType, y.strObjectType, StringComparison.Ordinal)
                        || !string.Equals(x.strObjectPath, y.strObjectPath, StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }
                }
                catch (Exception)
                {
                    return false;
                }
                return true;
            }
        }

        public int GetHashCode(SCChangeElem obj)
        {
            // Hashes the same three fields with the same string comparers as Equals, treating null
            // strings as empty, so equal elements always get equal hashes.
            return ((int)obj.ctChangeType ^ StringComparer.Ordinal.GetHashCode(obj.strObjectType ?? string.Empty) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(obj.strObjectPath ?? string.Empty)).GetHashCode();
        }
    }
}
