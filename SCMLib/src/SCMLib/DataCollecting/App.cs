namespace SCMLib.DataCollecting
{
    /// <summary>
    /// Settings of the collecting application that its providers share.
    /// </summary>
    public sealed class App
    {
        private static readonly App current = new App();

        public static App Current
        {
            get { return current; }
        }

        /// <summary>
        /// WMI namespace under which registry records are filed (the registry provider's).
        /// </summary>
        public string WMICollectorNamespace
        {
            get { return @"root\default"; }
        }
    }
}
