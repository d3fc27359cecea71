using System;
using System.ComponentModel;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;

namespace SCMLib.ServerAnalysis
{
    /// <summary>
    /// Facts about the servers the library works on.
    /// </summary>
    public class ServerHelper
    {
        /// <summary>
        /// This machine's fully qualified DNS name.
        /// </summary>
        public static string GetLocalFqdn()
        {
            return Dns.GetHostEntry(Environment.MachineName).HostName;
        }
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool LookupAccountName(string lpSystemName, string lpAccountName, byte[] Sid,
            ref uint cbSid, StringBuilder ReferencedDomainName, ref uint cchReferencedDomainName, out int peUse);

        private const int ERROR_INSUFFICIENT_BUFFER = 122;

        /// <summary>
        /// The SID of an account as the given server resolves its name (advapi32 LookupAccountName).
        /// </summary>
        public SecurityIdentifier LookupAccountName(string server, string accountName)
        {
            uint sidSize = 0, domainSize = 0;
            int use;
            if (!LookupAccountName(server, accountName, null, ref sidSize, null, ref domainSize, out use))
            {
                int error = Marshal.GetLastWin32Error();
                if (error != ERROR_INSUFFICIENT_BUFFER)
                    throw new Win32Exception(error);
            }
            byte[] sid = new byte[sidSize];
            StringBuilder domain = new StringBuilder((int)domainSize);
            if (!LookupAccountName(server, accountName, sid, ref sidSize, domain, ref domainSize, out use))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            return new SecurityIdentifier(sid, 0);
        }
    }
}
