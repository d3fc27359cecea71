using System;
using System.Collections.Generic;

namespace EllaVanLib.DataBase.SC
{
    /// <summary>
    /// Change details are the same when they are about the same property (name compared
    /// without regard to case); their values may differ.
    /// </summary>
    public class ChangeDetailsComparer : IEqualityComparer<SCChangeDetails>
    {
        public bool Equals(SCChangeDetails x, SCChangeDetails y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x == null || y == null)
                return false;
            return StringComparer.OrdinalIgnoreCase.Equals(x.strPropName ?? string.Empty, y.strPropName ?? string.Empty);
        }

        public int GetHashCode(SCChangeDetails obj)
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(obj.strPropName ?? string.Empty);
        }
    }
}
