namespace SCMLib
{
    /// <summary>
    /// Delimiters of the "key~value#key~value" lines of event files and snapshot dump files.
    /// </summary>
    public static class controls
    {
        /// <summary>Separates the fields of a line.</summary>
        public const string Delemiter = "#";

        /// <summary>Separates a field's name from its value.</summary>
        public const string Equial = "~";
    }
}
