// Strongly typed access to Resource1.resx (licence notices, links, module names).
namespace sessioninterfaces.Help_Utils
{
    internal class Resource1
    {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("sessioninterfaces.Help_Utils.Resource1", typeof(Resource1).Assembly);
                return resourceMan;
            }
        }

        internal static string Sync_Module_Name_Pattern
        {
            get { return ResourceManager.GetString("Sync_Module_Name_Pattern", resourceCulture); }
        }

        internal static string License_Not_Licensed
        {
            get { return ResourceManager.GetString("License_Not_Licensed", resourceCulture); }
        }

        internal static string License_Commercial
        {
            get { return ResourceManager.GetString("License_Commercial", resourceCulture); }
        }

        internal static string License_Trial
        {
            get { return ResourceManager.GetString("License_Trial", resourceCulture); }
        }

        internal static string License_Contact_Change
        {
            get { return ResourceManager.GetString("License_Contact_Change", resourceCulture); }
        }

        internal static string WebSite_URL
        {
            get { return ResourceManager.GetString("WebSite_URL", resourceCulture); }
        }

        internal static string License_Disabled
        {
            get { return ResourceManager.GetString("License_Disabled", resourceCulture); }
        }

        internal static string License_Compare_Link_Pattern
        {
            get { return ResourceManager.GetString("License_Compare_Link_Pattern", resourceCulture); }
        }

        internal static string License_Compare_Link_Text
        {
            get { return ResourceManager.GetString("License_Compare_Link_Text", resourceCulture); }
        }

        internal static string LicenseEntering_Link_Text
        {
            get { return ResourceManager.GetString("LicenseEntering_Link_Text", resourceCulture); }
        }

        internal static string WebSite_Link_Text
        {
            get { return ResourceManager.GetString("WebSite_Link_Text", resourceCulture); }
        }

        internal static string Sales_URL
        {
            get { return ResourceManager.GetString("Sales_URL", resourceCulture); }
        }

        internal static string Order_Support_URL_pattern
        {
            get { return ResourceManager.GetString("Order_Support_URL_pattern", resourceCulture); }
        }
    }
}
