namespace EllaVanLib
{
    public static partial class DB_Utils
    {
        /// <summary>
        /// The text in the language of the reports. Only one language ships, so it reads as given.
        /// </summary>
        public static string LocalizeText(string text)
        {
            return text;
        }
    }
}
