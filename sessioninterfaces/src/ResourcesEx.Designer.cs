// Strongly typed access to ResourcesEx.resx (subscription folder and file names).
namespace sessioninterfaces
{
    internal class ResourcesEx
    {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("sessioninterfaces.ResourcesEx", typeof(ResourcesEx).Assembly);
                return resourceMan;
            }
        }

        internal static string SubscriptionFolderName
        {
            get { return ResourceManager.GetString("SubscriptionFolderName", resourceCulture); }
        }

        internal static string SubscriptionFileName
        {
            get { return ResourceManager.GetString("SubscriptionFileName", resourceCulture); }
        }
    }
}
