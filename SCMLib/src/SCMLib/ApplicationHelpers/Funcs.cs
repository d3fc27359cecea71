namespace SCMLib.ApplicationHelpers
{
    /// <summary>
    /// Helpers of the hosting applications.
    /// </summary>
    public static class Funcs
    {
        /// <summary>
        /// Joins two names into one key path (product code and managed object name), one
        /// backslash between them.
        /// </summary>
        public static string Combine(string s1, string s2)
        {
            string first = (s1 ?? string.Empty).TrimEnd('\\');
            string second = (s2 ?? string.Empty).TrimStart('\\');
            if (first.Length == 0)
                return second;
            if (second.Length == 0)
                return first;
            return first + "\\" + second;
        }
    }
}
