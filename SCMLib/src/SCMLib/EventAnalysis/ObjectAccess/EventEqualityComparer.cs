using System.Collections.Generic;

namespace SCMLib.EventAnalysis.ObjectAccess
{
    /// <summary>
    /// Events are the same when they are about the same handle: an open event and the
    /// access and close events of the handle it opened.
    /// </summary>
    public class EventEqualityComparer<T> : IEqualityComparer<T> where T : IOaEvent
    {
        public bool Equals(T x, T y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x == null || y == null)
                return false;
            return x.HandleId == y.HandleId;
        }

        public int GetHashCode(T obj)
        {
            return obj.HandleId.GetHashCode();
        }
    }
}
