/*
 * Declares the P/Invoke entry points and native layouts used to read Local Security Authority
 * policy data. A caller opens a policy handle with LsaOpenPolicy, using an access mask from
 * PolicyObjectAccessRights, then queries a POLICY_INFORMATION_CLASS with
 * LsaQueryInformationPolicy. The returned buffer is marshaled into one of the struct layouts,
 * freed with LsaFreeMemory, and the handle is closed with LsaClose. NTSTATUS results can be turned
 * into Win32 error codes with LsaNtStatusToWinError. The structs use sequential layout, so their
 * field order and types must match the native definitions exactly.
 */
using System;
using System.Runtime.InteropServices;

namespace SCMLib.ServerAnalysis
{
    /// <summary>
    /// Local Security Authority policy functions of advapi32.dll.
    /// </summary>
    public static class AdvApiWrapper
    {
        /// <summary>
        /// Returns a pointer to the SID's sub-authority count byte, not the count itself; read it
        /// through Marshal.
        /// </summary>
        [DllImport("advapi32.dll")]
        public static extern IntPtr GetSidSubAuthorityCount(IntPtr pSid);

        /// <summary>
        /// Returns a pointer to the sub-authority at the given index; keep the index below the
        /// count read above.
        /// </summary>
        [DllImport("advapi32.dll")]
        public static extern IntPtr GetSidSubAuthority(IntPtr pSid, int nSubAuthority);

        /// <summary>
        /// Returns an NTSTATUS in which zero means success; the handle comes back through the ref
        /// argument, and the attributes struct is passed zeroed, with Length set.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, PreserveSig = true)]
        public static extern uint LsaOpenPolicy(IntPtr systemName, ref LSA_OBJECT_ATTRIBUTES objectAttributes, uint desiredAccess, ref IntPtr policyHandle);

        /// <summary>
        /// The buffer is allocated by the LSA and must be released with LsaFreeMemory;
        /// ServerHelper.CollectNodeInfo does this in finally blocks after marshaling.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, PreserveSig = true)]
        public static extern uint LsaQueryInformationPolicy(IntPtr policyHandle, POLICY_INFORMATION_CLASS informationClass, out IntPtr buffer);

        [DllImport("advapi32.dll", SetLastError = false, PreserveSig = true)]
        public static extern int LsaNtStatusToWinError(uint status);

        [DllImport("advapi32.dll", SetLastError = true, PreserveSig = true)]
        public static extern uint LsaClose(IntPtr policyHandle);

        [DllImport("advapi32.dll", SetLastError = true, PreserveSig = true)]
        public static extern uint LsaFreeMemory(IntPtr buffer);
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct LSA_UNICODE_STRING
    {
        /// <summary>
        /// Length and MaximumLength count bytes, not characters, which is why ServerHelper halves
        /// Length; the buffer need not end with a null.
        /// </summary>
        public ushort Length;
        public ushort MaximumLength;
        public IntPtr Buffer;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct LSA_OBJECT_ATTRIBUTES
    {
        public int Length;
        public IntPtr RootDirectory;
        public IntPtr ObjectName;
        public uint Attributes;
        public IntPtr SecurityDescriptor;
        public IntPtr SecurityQualityOfService;
    }

    /// <summary>
    /// POLICY_ACCOUNT_DOMAIN_INFO: the name and SID of the server's account domain.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct POLICY_ACCOUNT_DOMAIN_INFO
    {
        public LSA_UNICODE_STRING DomainName;
        public IntPtr DomainSid;
    }

    /// <summary>
    /// POLICY_DNS_DOMAIN_INFO: the server's primary domain.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct POLICY_DNS_DOMAIN_INFO
    {
        public LSA_UNICODE_STRING Name;
        public LSA_UNICODE_STRING DnsDomainName;
        public LSA_UNICODE_STRING DnsForestName;
        public Guid DomainGuid;
        public IntPtr Sid;
    }

    /// <summary>
    /// Numbering starts at 1 so each member keeps its native value: PolicyAccountDomainInformation
    /// is 5 and PolicyDnsDomainInformation is 12.
    /// </summary>
    public enum POLICY_INFORMATION_CLASS
    {
        PolicyAuditLogInformation = 1,
        PolicyAuditEventsInformation,
        PolicyPrimaryDomainInformation,
        PolicyPdAccountInformation,
        PolicyAccountDomainInformation,
        PolicyLsaServerRoleInformation,
        PolicyReplicaSourceInformation,
        PolicyDefaultQuotaInformation,
        PolicyModificationInformation,
        PolicyAuditFullSetInformation,
        PolicyAuditFullQueryInformation,
        PolicyDnsDomainInformation,
        PolicyDnsDomainInformationInt,
        PolicyLocalAccountDomainInformation
    }

    /// <summary>
    /// Flag values are combined with |; ServerHelper opens the policy with
    /// POLICY_VIEW_LOCAL_INFORMATION alone.
    /// </summary>
    [Flags]
    public enum PolicyObjectAccessRights : uint
    {
        POLICY_VIEW_LOCAL_INFORMATION = 0x00000001,
        POLICY_VIEW_AUDIT_INFORMATION = 0x00000002,
        POLICY_GET_PRIVATE_INFORMATION = 0x00000004,
        POLICY_TRUST_ADMIN = 0x00000008,
        POLICY_CREATE_ACCOUNT = 0x00000010,
        POLICY_CREATE_SECRET = 0x00000020,
        POLICY_CREATE_PRIVILEGE = 0x00000040,
        POLICY_SET_DEFAULT_QUOTA_LIMITS = 0x00000080,
        POLICY_SET_AUDIT_REQUIREMENTS = 0x00000100,
        POLICY_AUDIT_LOG_ADMIN = 0x00000200,
        POLICY_SERVER_ADMIN = 0x00000400,
        POLICY_LOOKUP_NAMES = 0x00000800,
        POLICY_NOTIFICATION = 0x00001000
    }
}
