using System;
using System.Net;

namespace SCMLib.ServerAnalysis
{
    /// <summary>
    /// Facts about the servers the library works on.
    /// </summary>
    public static class ServerHelper
    {
        /// <summary>
        /// This machine's fully qualified DNS name.
        /// </summary>
        public static string GetLocalFqdn()
        {
            return Dns.GetHostEntry(Environment.MachineName).HostName;
        }
    }
}
