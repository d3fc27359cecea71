/// <summary>
///   A strongly-typed resource class, for looking up localized strings, etc.
/// </summary>
// StronglyTypedResourceBuilder class generated via a tool like ResGen or Visual Studio.
// To add or remove a member, edit your .ResX file then rerun ResGen with the /str option, or rebuild your VS project.
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
internal sealed class ResourceStrings {
    
    private static global::System.Resources.ResourceManager resourceMan;
    
    private static global::System.Globalization.CultureInfo resourceCulture;
    
    internal ResourceStrings() {
    }

    /// <summary>
    ///   Returns the cached ResourceManager instance used by this class.
    /// </summary>
    internal static global::System.Resources.ResourceManager GetResourceManager() {
        if (object.ReferenceEquals(resourceMan, null)) {
            global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("RepositoryLib.Properties.Resources", typeof(ResourceStrings).Assembly);
            resourceMan = temp;
        }
        return resourceMan;
    }
    
    /// <summary>
    ///   Returns the culture used for all resource lookups using this strongly typed resource class.
    /// </summary>
    internal static global::System.Globalization.CultureInfo GetCulture() {
        return resourceCulture;
    }
    
    /// <summary>
    ///   Overrides the current thread's CurrentUICulture property for all
    ///   resource lookups using this strongly typed resource class.
    /// </summary>
    internal static void SetCulture(global::System.Globalization.CultureInfo value) {
        resourceCulture = value;
    }
    
    internal static string GetStringT() {
        return GetResourceManager().GetString("CannotOpenDirPattern", resourceCulture);
    }
    
    internal static string GetStringU() {
        return GetResourceManager().GetString("IncorrectTypeCast", resourceCulture);
    }
    
    internal static string GetStringV() {
        return GetResourceManager().GetString("IncorrectFileNameMsg", resourceCulture);
    }
    
    internal static string GetStringW() {
        return GetResourceManager().GetString("RecordNumberMatchFail", resourceCulture);
    }
    
    internal static string GetStringX() {
        return GetResourceManager().GetString("RecordNumberMatchSuccess", resourceCulture);
    }
    
    internal static string GetStringY() {
        return GetResourceManager().GetString("StringY", resourceCulture);
    }
}
