namespace SCMLib
{
    /// <summary>
    /// Localization of the texts of the snapshot report: db for report texts, wmi for WMI
    /// messages. Only one language ships, so a text reads as given.
    /// </summary>
    public static class Features
    {
        public static string db(string text)
        {
            return text;
        }

        public static string wmi(string text)
        {
            return text;
        }
    }
}
