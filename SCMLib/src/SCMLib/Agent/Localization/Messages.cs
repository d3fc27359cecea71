/*
 * Supplies localized texts for the agent's operations from the resources embedded under
 * SCMLib.Agent.Localization.Messages. These include the exception message that AuditSettings uses
 * when its result is requested before its worker has finished. One ResourceManager is created
 * lazily and shared by all properties. Each property resolves its key against the current UI
 * culture, and a missing key yields null.
 */
namespace SCMLib.Agent.Localization
{
    /// <summary>
    /// Strongly typed access to the Messages resources (Messages.resx beside this file).
    /// </summary>
    internal static class Messages
    {
        /// <summary>
        /// Null until ResourceManager is first read; afterwards the same instance answers every
        /// property.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // If no resources are embedded under this base name, GetString throws
                // MissingManifestResourceException instead of returning a text.
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("SCMLib.Agent.Localization.Messages", typeof(Messages).Assembly);
                return resourceMan;
            }
        }

        internal static string SessionNotExists
        {
            get { return ResourceManager.GetString("SessionNotExists"); }
        }

        internal static string EventCollectionIsNotFinished
        {
            // Used as the message of the InvalidOperationException that AuditSettings throws when
            // its result is read while the worker is still unstarted or alive.
            get { return ResourceManager.GetString("EventCollectionIsNotFinished"); }
        }

        internal static string BadStorageData
        {
            get { return ResourceManager.GetString("BadStorageData"); }
        }

        internal static string CanNotProcessStorageData
        {
            get { return ResourceManager.GetString("CanNotProcessStorageData"); }
        }

        internal static string BadAnalysisTask
        {
            get { return ResourceManager.GetString("BadAnalysisTask"); }
        }

        internal static string ErrorDeleteOldDataInStorage
        {
            get { return ResourceManager.GetString("ErrorDeleteOldDataInStorage"); }
        }

        internal static string AnalysisFailed
        {
            get { return ResourceManager.GetString("AnalysisFailed"); }
        }

        internal static string BadEventTask
        {
            get { return ResourceManager.GetString("BadEventTask"); }
        }

        internal static string FailedToInitializeTaskState
        {
            get { return ResourceManager.GetString("FailedToInitializeTaskState"); }
        }

        internal static string CanNotWriteLogBackupSettingsOnAgentSideError
        {
            // Each access repeats the lookup, so the text follows the calling thread's current UI
            // culture.
            get { return ResourceManager.GetString("CanNotWriteLogBackupSettingsOnAgentSideError"); }
        }
    }
}
