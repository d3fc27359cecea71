using System;
using EllaVanLib.DataBase.SC;

namespace SCMLib
{
    /// <summary>
    /// The result an agent's local snapshot leaves for the console: its snapshot (dump files and
    /// errors) and the changes found against the previous one, saved through the changes manager.
    /// </summary>
    [Serializable]
    public class SCMAgentReturnClass
    {
        public WMISnapshotLite snapLite;
        public SCChanges changes;

        public SCMAgentReturnClass()
        {
        }

        public SCMAgentReturnClass(WMISnapshotLite snapLite, SCChanges changes)
        {
            this.snapLite = snapLite;
            this.changes = changes;
        }
    }
}
