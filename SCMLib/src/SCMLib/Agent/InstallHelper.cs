using System;

namespace SCMLib.Agent
{
    /// <summary>
    /// Facts about agent installations.
    /// </summary>
    public static class InstallHelper
    {
        /// <summary>
        /// The one persistent storage that agents of version 3.0 kept their data in; sessions
        /// stored before storages were created per run are given it when they are upgraded.
        /// </summary>
        public static readonly Guid Sccr30AgentStorage = new Guid("{6f0c2d7e-3a30-4c1b-9e30-000000000030}");
    }
}
