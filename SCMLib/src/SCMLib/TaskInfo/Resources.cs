/*
 * Reads profile strings by name from the embedded resource set SCMLib.TaskInfo.Resources of this
 * assembly, through one shared ResourceManager.
 */
namespace SCMLib.TaskInfo
{
    /// <summary>
    /// Strings of the profiles (Resources.resx).
    /// </summary>
    public static class Resources
    {
        private static readonly System.Resources.ResourceManager resourceManager = new System.Resources.ResourceManager("SCMLib.TaskInfo.Resources", typeof(Resources).Assembly);

        /// <summary>
        /// The lookup runs on every read, for the current UI culture. GetString returns null when
        /// the name is absent.
        /// </summary>
        public static string ProfileDefaultFileName
        {
            get { return resourceManager.GetString("ProfileDefaultFileName"); }
        }

        public static string ManagedObjectPropertiesFolder
        {
            get { return resourceManager.GetString("ManagedObjectPropertiesFolder"); }
        }
    }
}
