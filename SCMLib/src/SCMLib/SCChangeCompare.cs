using System.Collections;
using EllaVanLib.DataBase.SC;

namespace SCMLib
{
    /// <summary>
    /// Orders the details of a change by the time they were made, earliest first.
    /// </summary>
    public class SCChangeCompare : IComparer
    {
        public int Compare(object x, object y)
        {
            SCChangeDetails a = (SCChangeDetails)x;
            SCChangeDetails b = (SCChangeDetails)y;
            return a.when.CompareTo(b.when);
        }
    }
}
