using System;

namespace SCMLib.ServerAnalysis
{
    /// <summary>
    /// Receives the failures met while a node's information is collected.
    /// </summary>
    public interface INodeErrorListener
    {
        void OnError(Exception ex);
    }
}
