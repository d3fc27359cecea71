/// <summary>
/// Names of the record properties of the DNS record collection (ProtocolStrings.resx).
/// </summary>
internal static class ProtocolStrings
{
    private static readonly System.Resources.ResourceManager resourceManager = new System.Resources.ResourceManager("ProtocolStrings", typeof(ProtocolStrings).Assembly);

    public static string RBPropertyMachine
    {
        get { return resourceManager.GetString("RBPropertyMachine"); }
    }

    public static string RBPropertyUsageRole
    {
        get { return resourceManager.GetString("RBPropertyUsageRole"); }
    }

    public static string RBPropertyDnsSuffix
    {
        get { return resourceManager.GetString("RBPropertyDnsSuffix"); }
    }
}
