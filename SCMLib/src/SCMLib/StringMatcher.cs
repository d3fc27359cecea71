using EllaVanLib;

namespace SCMLib
{
    /// <summary>
    /// Finds which of a list of wildcard patterns a text matches.
    /// </summary>
    public static class StringMatcher
    {
        /// <summary>The first pattern ('*' and '?' wildcards, case-insensitive) that the text matches; null when none does.</summary>
        public static string FindMatch(string[] patterns, string text)
        {
            if (patterns == null || text == null)
                return null;
            foreach (string pattern in patterns)
            {
                if (!string.IsNullOrEmpty(pattern) && AD_Utils.IsInWildcards(text, pattern.Trim()))
                    return pattern;
            }
            return null;
        }
    }
}
