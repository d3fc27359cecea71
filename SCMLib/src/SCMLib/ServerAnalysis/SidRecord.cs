using System;

namespace SCMLib.ServerAnalysis
{
    /// <summary>
    /// A SID as a lookup returns it: the SID (native memory), its kind and the name of the domain
    /// it was found in.
    /// </summary>
    public struct SidRecord
    {
        public IntPtr pSID;
        public SID_NAME_USE use;
        public string referencedDomainName;
    }
}
