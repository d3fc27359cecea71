namespace SCMLib
{
    /// <summary>
    /// Names of the folders and files the agent's local snapshot keeps in the save path.
    /// </summary>
    public static class EllaVanProductInfo
    {
        public const string EllaVanTempFolder = "Temp";
        public const string EllaVanResultFilename = "SCMAgentResult.xml";
    }
}
