using System;

namespace SCMLib.Agent.Operations
{
    /// <summary>
    /// Who asks the agent: the product server, the managed object and the server the agent runs on.
    /// </summary>
    [Serializable]
    public class ClientInfo
    {
        public string ProductServer;
        public string ManagedObject;
        public string TargetServer;
    }
}
