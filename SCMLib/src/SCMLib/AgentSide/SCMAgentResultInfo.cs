using System;

namespace SCMLib
{
    /// <summary>
    /// The result file an agent's local snapshot writes beside its archive (XML): the server, the
    /// archive of its SCMAgentReturnClass, the name of its dump and whether it was the first run.
    /// </summary>
    [Serializable]
    public class SCMAgentResultInfo
    {
        public string ServerName;
        public string ArchiveName;
        public string DumpInternalName;
        public bool Init;
    }
}
