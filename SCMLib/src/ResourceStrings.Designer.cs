/// <summary>
///   A strongly-typed resource class, for looking up localized strings, etc.
/// </summary>
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
internal sealed class ResourceStrings {
    
    private static global::System.Resources.ResourceManager resourceMan;
    
    private static global::System.Globalization.CultureInfo resourceCulture;

    internal static global::System.Resources.ResourceManager GetResourceManager() {
        if (object.ReferenceEquals(resourceMan, null)) {
            global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager(@"SCMLib.FileWatcherThread", typeof(ResourceStrings).Assembly);
            resourceMan = temp;
        }
        return resourceMan;
    }
    
    internal static global::System.Globalization.CultureInfo GetResourceCulture() {
        return resourceCulture;
    }

    internal static void SetResourceCulture(global::System.Globalization.CultureInfo value) {
        resourceCulture = value;
    }
    
    internal static string GetStringOne() {
        return GetResourceManager().GetString(StringTable.axq(1787380044), resourceCulture);
    }
    
    internal static string GetStringTwo() {
        return GetResourceManager().GetString(StringTable.axq(1787380068), resourceCulture);
    }
    
    internal static string GetStringThree() {
        return GetResourceManager().GetString(StringTable.axq(1787379863), resourceCulture);
    }
    
    internal static string GetStringFour() {
        return GetResourceManager().GetString(StringTable.axq(1787379840), resourceCulture);
    }

    internal static string GetStringFive() {
        return GetResourceManager().GetString(StringTable.axq(1787379895), resourceCulture);
    }

    internal static string GetStringSix() {
        return GetResourceManager().GetString(StringTable.axq(1787379884), resourceCulture);
    }

    internal static string GetStringSeven() {
        return GetResourceManager().GetString(StringTable.axq(1787379923), resourceCulture);
    }

    internal static string GetStringEight() {
        return GetResourceManager().GetString(StringTable.axq(1787379917), resourceCulture);
    }

    internal static string GetStringNine() {
        return GetResourceManager().GetString(StringTable.axq(1787379963), resourceCulture);
    }

    internal static string GetStringTen() {
        return GetResourceManager().GetString(StringTable.axq(1787379944), resourceCulture);
    }
}
