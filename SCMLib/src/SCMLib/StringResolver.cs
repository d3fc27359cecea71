namespace SCMLib
{
    /// <summary>
    /// The hidden strings of the library and the programs. Their texts are not part of this tree: each id gives a neutral
    /// stand-in text made from the id, the same text every time.
    /// </summary>
    public static class StringResolver
    {
        public static string axq(int id)
        {
            return "str" + id;
        }

        public static string ResolveString(int id)
        {
            return "str" + id;
        }
    }
}
