// Strongly typed access to Shared_Strings.resx (joining words, link error text).
namespace sessioninterfaces
{
    internal class Shared_Strings
    {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("sessioninterfaces.Shared_Strings", typeof(Shared_Strings).Assembly);
                return resourceMan;
            }
        }

        internal static string _AND
        {
            get { return ResourceManager.GetString("_AND", resourceCulture); }
        }

        internal static string _COMMA
        {
            get { return ResourceManager.GetString("_COMMA", resourceCulture); }
        }

        internal static string _ERROR_LOADING_LINK_TO_WEB_PAGE
        {
            get { return ResourceManager.GetString("_ERROR_LOADING_LINK_TO_WEB_PAGE", resourceCulture); }
        }
    }
}
