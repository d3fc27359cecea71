namespace EllaVanLib
{
    /// <summary>
    /// Texts the shared windows show.
    /// </summary>
    public static class ResourceEx
    {
        public static string STR_ERR_FRAMEWORK_NOT_INSTALLED = "The .NET Framework the agent needs is not installed on {0}.";
        public static string STR_AGENTS_TOOLTIP = "Agents run on the monitored servers, collect the data there and send only the results, which lowers the network traffic.";
    }
}
