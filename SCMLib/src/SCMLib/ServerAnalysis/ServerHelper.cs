using System;
using System.Collections.Generic;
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
        /// <summary>
        /// Error-mode flags of kernel32's SetErrorMode.
        /// </summary>
        [Flags]
        public enum ErrorModes : uint
        {
            SYSTEM_DEFAULT = 0x0,
            SEM_FAILCRITICALERRORS = 0x0001,
            SEM_NOGPFAULTERRORBOX = 0x0002,
            SEM_NOALIGNMENTFAULTEXCEPT = 0x0004,
            SEM_NOOPENFILEERRORBOX = 0x8000
        }

        [DllImport("kernel32.dll", EntryPoint = "SetErrorMode")]
        private static extern ErrorModes NativeSetErrorMode(ErrorModes uMode);

        /// <summary>
        /// Sets the process's error mode (which system error boxes it suppresses) and returns the
        /// previous one. A host without kernel32 (Mono off Windows) shows no such boxes, so there
        /// is nothing to set: it returns the system default.
        /// </summary>
        public static ErrorModes SetErrorMode(ErrorModes mode)
        {
            try
            {
                return NativeSetErrorMode(mode);
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                return ErrorModes.SYSTEM_DEFAULT;
            }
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

        /// <summary>
        /// The node of the named server with what its Local Security Authority tells: the account
        /// domain (NetBIOS name and SID, which is the server's own SID) and the primary domain
        /// (DNS name and SID). Each failure goes to the error list; the node keeps the name.
        /// </summary>
        public BaseNode CollectNodeInfo(string serverName, List<SCMLib.ServerSessions.Error> errList)
        {
            return CollectNodeInfo(serverName, new ErrorsToList(serverName, errList));
        }

        public BaseNode CollectNodeInfo(string serverName, INodeErrorListener listener)
        {
            BaseNode node = new BaseNode();
            node.ServerData.ServerName = serverName;

            try
            {
                using (LsaPolicy policy = new LsaPolicy(serverName, PolicyObjectAccessRights.POLICY_VIEW_LOCAL_INFORMATION))
                {
                    IntPtr info = policy.GetLsaInfo(POLICY_INFORMATION_CLASS.PolicyAccountDomainInformation);
                    try
                    {
                        POLICY_ACCOUNT_DOMAIN_INFO account = (POLICY_ACCOUNT_DOMAIN_INFO)Marshal.PtrToStructure(info, typeof(POLICY_ACCOUNT_DOMAIN_INFO));
                        node.ServerData.NetBiosName = ReadLsaString(account.DomainName);
                        if (account.DomainSid != IntPtr.Zero)
                        {
                            node.ServerData.AccountDomainSid = new SecurityIdentifier(account.DomainSid);
                            node.ServerData.ServerSid = node.ServerData.AccountDomainSid;
                        }
                    }
                    finally
                    {
                        AdvApiWrapper.LsaFreeMemory(info);
                    }

                    info = policy.GetLsaInfo(POLICY_INFORMATION_CLASS.PolicyDnsDomainInformation);
                    try
                    {
                        POLICY_DNS_DOMAIN_INFO dns = (POLICY_DNS_DOMAIN_INFO)Marshal.PtrToStructure(info, typeof(POLICY_DNS_DOMAIN_INFO));
                        node.ServerData.DomainDnsName = ReadLsaString(dns.DnsDomainName);
                        if (dns.Sid != IntPtr.Zero)
                            node.ServerData.PrimaryDomainSid = new SecurityIdentifier(dns.Sid);
                    }
                    finally
                    {
                        AdvApiWrapper.LsaFreeMemory(info);
                    }
                }
            }
            catch (Exception ex)
            {
                listener.OnError(ex);
            }

            return node;
        }

        /// <summary>
        /// The error that explains why a node could not be used: when its account domain SID is
        /// missing (AccountDomainSidException), the first error met while collecting the node's
        /// information; otherwise the error itself.
        /// </summary>
        public Exception MatchErrors(List<Exception> collected, Exception error)
        {
            if (error is AccountDomainSidException && collected != null && collected.Count > 0)
                return collected[0];
            return error;
        }

        /// <summary>
        /// Whether the node is this machine (by name or by the DNS name it resolves to).
        /// </summary>
        public bool CheckLocalHost(BaseNode node)
        {
            string name = node.ServerData.ServerName;
            if (string.IsNullOrEmpty(name))
                return false;
            if (string.Equals(name, "localhost", StringComparison.OrdinalIgnoreCase) || name == "."
                || string.Equals(name, Environment.MachineName, StringComparison.OrdinalIgnoreCase))
                return true;
            try
            {
                return string.Equals(Dns.GetHostEntry(name).HostName, GetLocalFqdn(), StringComparison.OrdinalIgnoreCase);
            }
            catch (System.Net.Sockets.SocketException)
            {
                return false;
            }
        }

        private static string ReadLsaString(LSA_UNICODE_STRING s)
        {
            if (s.Buffer == IntPtr.Zero || s.Length == 0)
                return null;
            return Marshal.PtrToStringUni(s.Buffer, s.Length / 2);
        }
    }
}
