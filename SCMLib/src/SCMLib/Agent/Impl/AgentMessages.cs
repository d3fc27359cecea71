/*
 * Supplies the agent's message texts from the resources embedded in this assembly under the name
 * SCMLib.Agent.Impl.AgentMessages. One ResourceManager is created on first access and kept in a
 * static field. Each property then looks up the entry whose key it names. A lookup uses the
 * current UI culture and falls back to the neutral resources. A key that the resources lack gives
 * null.
 */
namespace SCMLib.Agent.Impl
{
    /// <summary>
    /// Strongly typed access to the AgentMessages resources (AgentMessages.resx beside this file).
    /// </summary>
    internal static class AgentMessages
    {
        /// <summary>
        /// Null until ResourceManager is first read; after that, the same instance serves every
        /// lookup below.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // The base name must match the resource name embedded in the assembly, or every
                // GetString below throws MissingManifestResourceException.
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("SCMLib.Agent.Impl.AgentMessages", typeof(AgentMessages).Assembly);
                return resourceMan;
            }
        }

        internal static string AMT_AgentStart
        {
            // The key literal must match an entry in the resources; a key that is absent returns
            // null rather than throwing.
            get { return ResourceManager.GetString("AMT_AgentStart"); }
        }

        internal static string AMT_WatcherStart
        {
            get { return ResourceManager.GetString("AMT_WatcherStart"); }
        }

        internal static string AMT_ThreadStopped
        {
            get { return ResourceManager.GetString("AMT_ThreadStopped"); }
        }

        internal static string AMT_CrFolders
        {
            get { return ResourceManager.GetString("AMT_CrFolders"); }
        }

        internal static string AMT_FolderCreated
        {
            get { return ResourceManager.GetString("AMT_FolderCreated"); }
        }

        internal static string AMT_MessHandlerStart
        {
            get { return ResourceManager.GetString("AMT_MessHandlerStart"); }
        }

        internal static string AMT_ThreadStop
        {
            get { return ResourceManager.GetString("AMT_ThreadStop"); }
        }

        internal static string AMT_MessHandlerStan
        {
            get { return ResourceManager.GetString("AMT_MessHandlerStan"); }
        }

        internal static string AMT_MainThreadStop
        {
            get { return ResourceManager.GetString("AMT_MainThreadStop"); }
        }

        internal static string AMT_WatcherStop
        {
            get { return ResourceManager.GetString("AMT_WatcherStop"); }
        }

        internal static string AMT_WatcherStan
        {
            get { return ResourceManager.GetString("AMT_WatcherStan"); }
        }

        /// <summary>
        /// Like every property here, this reads the resources on each access, so a change of the
        /// thread's UI culture shows on the next read.
        /// </summary>
        internal static string AMT_DelReport
        {
            get { return ResourceManager.GetString("AMT_DelReport"); }
        }
    }
}
