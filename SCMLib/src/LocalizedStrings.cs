using System.Globalization;
using System.Resources;

[System.Diagnostics.DebuggerNonUserCode]
[System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
internal sealed class LocalizedStrings
{
    private static ResourceManager resourceManager;
    private static CultureInfo resourceCulture;

    internal static ResourceManager GetResourceManager()
    {
        if (ReferenceEquals(resourceManager, null))
        {
            resourceManager = new ResourceManager(StringTable.Get(1787417712), typeof(LocalizedStrings).Assembly);
        }
        return resourceManager;
    }

    internal static CultureInfo GetResourceCulture()
    {
        return resourceCulture;
    }

    internal static void SetResourceCulture(CultureInfo culture)
    {
        resourceCulture = culture;
    }

    internal static string afr()
    {
        return "afr";
    }

    internal static string ahj()
    {
        return "ahj";
    }

    /// <summary>
    /// Settings path of the product database (the one the console reads too).
    /// </summary>
    internal static string GetConnectionString()
    {
        return SCMLib.StringResolver.ResolveString(-1268140392);
    }

    internal static string ErrorsFileName()
    {
        return GetResourceManager().GetString(StringTable.Get(1787420602), resourceCulture);
    }
}
