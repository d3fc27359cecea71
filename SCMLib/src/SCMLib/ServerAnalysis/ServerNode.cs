using System;

namespace SCMLib.ServerAnalysis
{
    /// <summary>
    /// A node that is one server; it starts with empty server data to fill in.
    /// </summary>
    [Serializable]
    public class ServerNode : Node
    {
        public ServerNode()
        {
            ServerData.InitServerData(this);
        }
    }
}
