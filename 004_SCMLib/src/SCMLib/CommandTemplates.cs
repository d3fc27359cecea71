namespace SCMLib
{
    /// <summary>
    /// The library's command and HTML templates. The scrambled-name members are hidden strings:
    /// each gives a neutral stand-in text made from its name.
    /// </summary>
    public static class CommandTemplates
    {
        public static string ago() { return "ago"; }

        public static string ahf() { return "ahf"; }
    }
}
