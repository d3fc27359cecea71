using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
[DebuggerNonUserCode]
sealed class ResourceStrings2
{
    private static System.Resources.ResourceManager resourceMan;
    private static CultureInfo resourceCulture;

    internal static System.Resources.ResourceManager ResourceManager()
    {
        if (object.ReferenceEquals(resourceMan, null))
        {
            System.Resources.ResourceManager temp = new System.Resources.ResourceManager("SCMLib.ResourceStrings2", typeof(ResourceStrings2).Assembly);
            resourceMan = temp;
        }
        return resourceMan;
    }

    internal static CultureInfo Culture()
    {
        return resourceCulture;
    }

    internal static void SetCulture(CultureInfo culture)
    {
        resourceCulture = culture;
    }

    internal static string LocalizedString01()
    {
        return ResourceManager().GetString("LocalizedString01", resourceCulture);
    }

    internal static string LocalizedString02()
    {
        return ResourceManager().GetString("LocalizedString02", resourceCulture);
    }

    internal static string LocalizedString03()
    {
        return ResourceManager().GetString("LocalizedString03", resourceCulture);
    }

    internal static string LocalizedString04()
    {
        return ResourceManager().GetString("LocalizedString04", resourceCulture);
    }

    internal static string LocalizedString05()
    {
        return ResourceManager().GetString("LocalizedString05", resourceCulture);
    }

    internal static string LocalizedString06()
    {
        return ResourceManager().GetString("LocalizedString06", resourceCulture);
    }

    internal static string LocalizedString07()
    {
        return ResourceManager().GetString("LocalizedString07", resourceCulture);
    }

    internal static string LocalizedString08()
    {
        return ResourceManager().GetString("LocalizedString08", resourceCulture);
    }

    internal static string LocalizedString09()
    {
        return ResourceManager().GetString("LocalizedString09", resourceCulture);
    }

    internal static string LocalizedString10()
    {
        return ResourceManager().GetString("LocalizedString10", resourceCulture);
    }

    internal static string LocalizedString11()
    {
        return ResourceManager().GetString("LocalizedString11", resourceCulture);
    }

    internal static string LocalizedString12()
    {
        return ResourceManager().GetString("LocalizedString12", resourceCulture);
    }

    internal static string LocalizedString13()
    {
        return ResourceManager().GetString("LocalizedString13", resourceCulture);
    }

    internal static string LocalizedString14()
    {
        return ResourceManager().GetString("LocalizedString14", resourceCulture);
    }

    internal static string LocalizedString15()
    {
        return ResourceManager().GetString("LocalizedString15", resourceCulture);
    }

    internal static string LocalizedString16()
    {
        return ResourceManager().GetString("LocalizedString16", resourceCulture);
    }

    internal static string LocalizedString17()
    {
        return ResourceManager().GetString("LocalizedString17", resourceCulture);
    }

    internal static string LocalizedString18()
    {
        return ResourceManager().GetString("LocalizedString18", resourceCulture);
    }

    internal static string LocalizedString19()
    {
        return ResourceManager().GetString("LocalizedString19", resourceCulture);
    }

    internal static string LocalizedString20()
    {
        return ResourceManager().GetString("LocalizedString20", resourceCulture);
    }

    internal static string LocalizedString21()
    {
        return ResourceManager().GetString("LocalizedString21", resourceCulture);
    }

    internal static string LocalizedString22()
    {
        return ResourceManager().GetString("LocalizedString22", resourceCulture);
    }

    internal static string LocalizedString23()
    {
        return ResourceManager().GetString("LocalizedString23", resourceCulture);
    }

    internal static string LocalizedString24()
    {
        return ResourceManager().GetString("LocalizedString24", resourceCulture);
    }

    internal static string LocalizedString25()
    {
        return ResourceManager().GetString("LocalizedString25", resourceCulture);
    }

    internal static string LocalizedString26()
    {
        return ResourceManager().GetString("LocalizedString26", resourceCulture);
    }

    internal static string LocalizedString27()
    {
        return ResourceManager().GetString("LocalizedString27", resourceCulture);
    }

    internal static string LocalizedString28()
    {
        return ResourceManager().GetString("LocalizedString28", resourceCulture);
    }

    internal static string LocalizedString29()
    {
        return ResourceManager().GetString("LocalizedString29", resourceCulture);
    }

    internal static string LocalizedString30()
    {
        return ResourceManager().GetString("LocalizedString30", resourceCulture);
    }

    internal static string LocalizedString31()
    {
        return ResourceManager().GetString("LocalizedString31", resourceCulture);
    }

    internal static string LocalizedString32()
    {
        return ResourceManager().GetString("LocalizedString32", resourceCulture);
    }

    internal static string LocalizedString33()
    {
        return ResourceManager().GetString("LocalizedString33", resourceCulture);
    }

    internal static string LocalizedString34()
    {
        return ResourceManager().GetString("LocalizedString34", resourceCulture);
    }

    internal static string LocalizedString35()
    {
        return ResourceManager().GetString("LocalizedString35", resourceCulture);
    }

    internal static string LocalizedString36()
    {
        return ResourceManager().GetString("LocalizedString36", resourceCulture);
    }

    internal static string LocalizedString37()
    {
        return ResourceManager().GetString("LocalizedString37", resourceCulture);
    }

    internal static string LocalizedString38()
    {
        return ResourceManager().GetString("LocalizedString38", resourceCulture);
    }

    internal static string LocalizedString39()
    {
        return ResourceManager().GetString("LocalizedString39", resourceCulture);
    }

    internal static string LocalizedString40()
    {
        return ResourceManager().GetString("LocalizedString40", resourceCulture);
    }

    internal static string LocalizedString41()
    {
        return ResourceManager().GetString("LocalizedString41", resourceCulture);
    }

    internal static string LocalizedString42()
    {
        return ResourceManager().GetString("LocalizedString42", resourceCulture);
    }

    internal static string LocalizedString43()
    {
        return ResourceManager().GetString("LocalizedString43", resourceCulture);
    }

    internal static string LocalizedString44()
    {
        return ResourceManager().GetString("LocalizedString44", resourceCulture);
    }

    internal static string LocalizedString45()
    {
        return ResourceManager().GetString("LocalizedString45", resourceCulture);
    }

    internal static string LocalizedString46()
    {
        return ResourceManager().GetString("LocalizedString46", resourceCulture);
    }

    internal static string LocalizedString47()
    {
        return ResourceManager().GetString("LocalizedString47", resourceCulture);
    }

    internal static string LocalizedString48()
    {
        return ResourceManager().GetString("LocalizedString48", resourceCulture);
    }

    internal static string LocalizedString49()
    {
        return ResourceManager().GetString("LocalizedString49", resourceCulture);
    }

    internal static string LocalizedString50()
    {
        return ResourceManager().GetString("LocalizedString50", resourceCulture);
    }

    internal static string LocalizedString51()
    {
        return ResourceManager().GetString("LocalizedString51", resourceCulture);
    }

    internal static string LocalizedString52()
    {
        return ResourceManager().GetString("LocalizedString52", resourceCulture);
    }

    internal static string LocalizedString53()
    {
        return ResourceManager().GetString("LocalizedString53", resourceCulture);
    }

    internal static string LocalizedString54()
    {
        return ResourceManager().GetString("LocalizedString54", resourceCulture);
    }

    internal static string LocalizedString55()
    {
        return ResourceManager().GetString("LocalizedString55", resourceCulture);
    }

    internal static string LocalizedString56()
    {
        return ResourceManager().GetString("LocalizedString56", resourceCulture);
    }

    internal static string LocalizedString57()
    {
        return ResourceManager().GetString("LocalizedString57", resourceCulture);
    }

    internal static string LocalizedString58()
    {
        return ResourceManager().GetString("LocalizedString58", resourceCulture);
    }

    internal static string LocalizedString59()
    {
        return ResourceManager().GetString("LocalizedString59", resourceCulture);
    }

    internal static string LocalizedString60()
    {
        return ResourceManager().GetString("LocalizedString60", resourceCulture);
    }

    internal static string LocalizedString61()
    {
        return ResourceManager().GetString("LocalizedString61", resourceCulture);
    }

    internal static string LocalizedString62()
    {
        return ResourceManager().GetString("LocalizedString62", resourceCulture);
    }

    internal static string LocalizedString63()
    {
        return ResourceManager().GetString("LocalizedString63", resourceCulture);
    }

    internal static string LocalizedString64()
    {
        return ResourceManager().GetString("LocalizedString64", resourceCulture);
    }

    internal static string LocalizedString65()
    {
        return ResourceManager().GetString("LocalizedString65", resourceCulture);
    }

    internal static string LocalizedString66()
    {
        return ResourceManager().GetString("LocalizedString66", resourceCulture);
    }

    internal static string LocalizedString67()
    {
        return ResourceManager().GetString("LocalizedString67", resourceCulture);
    }

    internal static string LocalizedString68()
    {
        return ResourceManager().GetString("LocalizedString68", resourceCulture);
    }

    internal static string LocalizedString69()
    {
        return ResourceManager().GetString("LocalizedString69", resourceCulture);
    }

    internal static string LocalizedString70()
    {
        return ResourceManager().GetString("LocalizedString70", resourceCulture);
    }

    internal static string LocalizedString71()
    {
        return ResourceManager().GetString("LocalizedString71", resourceCulture);
    }

    internal static string LocalizedString72()
    {
        return ResourceManager().GetString("LocalizedString72", resourceCulture);
    }

    internal static string LocalizedString73()
    {
        return ResourceManager().GetString("LocalizedString73", resourceCulture);
    }

    internal static string LocalizedString74()
    {
        return ResourceManager().GetString("LocalizedString74", resourceCulture);
    }
}
