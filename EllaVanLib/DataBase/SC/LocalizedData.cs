namespace EllaVanLib.DataBase.SC
{
    /// <summary>
    /// Texts of the change model shown in reports, for the current language.
    /// </summary>
    public class LocalizedData
    {
        private static readonly LocalizedData current = new LocalizedData();

        public static LocalizedData Current
        {
            get { return current; }
        }

        /// <summary>Who changed an object when no event tells it.</summary>
        public string Description_Unknown
        {
            get { return "Unknown"; }
        }
    }
}
