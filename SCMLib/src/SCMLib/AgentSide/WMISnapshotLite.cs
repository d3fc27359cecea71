using System;
using System.Collections.Generic;
using SCMLib.DataCollecting;

namespace SCMLib
{
    /// <summary>
    /// What an agent's local snapshot hands back of its WMISnapShot: the dump files it wrote and the
    /// errors it met.
    /// </summary>
    [Serializable]
    public class WMISnapshotLite
    {
        public List<string> lstPathDumps = new List<string>();
        public List<WMISnapShot.WMISnapError> snapErrors = new List<WMISnapShot.WMISnapError>();

        public WMISnapshotLite()
        {
        }

        public WMISnapshotLite(List<string> lstPathDumps, List<WMISnapShot.WMISnapError> snapErrors)
        {
            this.lstPathDumps = lstPathDumps;
            this.snapErrors = snapErrors;
        }
    }
}
