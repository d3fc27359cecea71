/*
 * Reads the legacy per-category audit settings of the local or a named computer through advapi32's
 * LSA functions. The constructor opens a policy handle with the requested rights and throws a
 * Win32Exception on failure. Each read of AuditEventTypeInformation queries that handle, turns
 * each category's option word into an AuditEventOption and frees the LSA's buffer. The handle
 * stays open until Dispose or the finalizer closes it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using static EllaVanLib.Audit.Policy;

namespace EllaVanLib.Audit
{
    /// <summary>
    /// The legacy audit policy of a computer, read from its LSA policy object (advapi32). The policy
    /// is opened with the given rights when the object is made and closed when it is disposed.
    /// </summary>
    public class AuditPolicy : IDisposable
    {
        /// <summary>
        /// Information class for audit events, and the success and failure bits of each option
        /// word.
        /// </summary>
        private const int PolicyAuditEventsInformation = 2;
        private const uint POLICY_AUDIT_EVENT_SUCCESS = 1;
        private const uint POLICY_AUDIT_EVENT_FAILURE = 2;

        /// <summary>
        /// Length and MaximumLength count bytes, not characters.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct LSA_UNICODE_STRING
        {
            public ushort Length;
            public ushort MaximumLength;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string Buffer;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct LSA_OBJECT_ATTRIBUTES
        {
            public int Length;
            public IntPtr RootDirectory;
            public IntPtr ObjectName;
            public uint Attributes;
            public IntPtr SecurityDescriptor;
            public IntPtr SecurityQualityOfService;
        }

        /// <summary>
        /// Holds the global auditing switch, a pointer to the array of 32-bit option words and the
        /// number of words in that array.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct POLICY_AUDIT_EVENTS_INFO
        {
            [MarshalAs(UnmanagedType.U1)]
            public bool AuditingMode;
            public IntPtr EventAuditingOptions;
            public uint MaximumAuditEventCount;
        }

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern uint LsaOpenPolicy(LSA_UNICODE_STRING[] systemName, ref LSA_OBJECT_ATTRIBUTES objectAttributes, uint desiredAccess, out IntPtr policyHandle);

        [DllImport("advapi32.dll")]
        private static extern uint LsaQueryInformationPolicy(IntPtr policyHandle, int informationClass, out IntPtr buffer);

        [DllImport("advapi32.dll")]
        private static extern uint LsaFreeMemory(IntPtr buffer);

        [DllImport("advapi32.dll")]
        private static extern uint LsaClose(IntPtr policyHandle);

        [DllImport("advapi32.dll")]
        private static extern int LsaNtStatusToWinError(uint status);

        // The category of each position of the LSA's option array (POLICY_AUDIT_EVENT_TYPE order).
        private static readonly AuditEventType[] LsaOrder =
        {
            AuditEventType.AuditCategorySystem, AuditEventType.AuditCategoryLogon, AuditEventType.AuditCategoryObjectAccess,
            AuditEventType.AuditCategoryPrivilegeUse, AuditEventType.AuditCategoryDetailedTracking, AuditEventType.AuditCategoryPolicyChange,
            AuditEventType.AuditCategoryAccountManagement, AuditEventType.AuditCategoryDirectoryServiceAccess, AuditEventType.AuditCategoryAccountLogon
        };

        /// <summary>
        /// IntPtr.Zero once the handle has been closed.
        /// </summary>
        private IntPtr handle;

        public AuditPolicy(string serverName, AccessMask access)
        {
            LSA_OBJECT_ATTRIBUTES attributes = new LSA_OBJECT_ATTRIBUTES();
            // Only the size is filled in; every other member stays zero.
            attributes.Length = Marshal.SizeOf(typeof(LSA_OBJECT_ATTRIBUTES));
            // Stays null for a null or empty serverName, which opens the local computer's policy.
            LSA_UNICODE_STRING[] system = null;
            if (!string.IsNullOrEmpty(serverName))
            {
                system = new LSA_UNICODE_STRING[1];
                system[0].Buffer = serverName;
                // Each character takes two bytes, and only MaximumLength counts the terminator:
                // "SRV01" gives 10 and 12.
                system[0].Length = (ushort)(serverName.Length * 2);
                system[0].MaximumLength = (ushort)((serverName.Length + 1) * 2);
            }
            // A nonzero NTSTATUS is turned into a Win32 error code for the exception.
            uint status = LsaOpenPolicy(system, ref attributes, (uint)access, out handle);
            if (status != 0)
                throw new Win32Exception(LsaNtStatusToWinError(status));
        }

        /// <summary>
        /// The audit option of each legacy category, as the LSA reports it.
        /// </summary>
        public Dictionary<AuditEventType, AuditEventOption> AuditEventTypeInformation
        {
            get
            {
                IntPtr buffer;
                uint status = LsaQueryInformationPolicy(handle, PolicyAuditEventsInformation, out buffer);
                if (status != 0)
                    throw new Win32Exception(LsaNtStatusToWinError(status));
                try
                {
                    // The option array lives inside the LSA buffer, so it is read here, before the
                    // finally block frees it.
                    POLICY_AUDIT_EVENTS_INFO info = (POLICY_AUDIT_EVENTS_INFO)Marshal.PtrToStructure(buffer, typeof(POLICY_AUDIT_EVENTS_INFO));
                    Dictionary<AuditEventType, AuditEventOption> result = new Dictionary<AuditEventType, AuditEventOption>();
                    // Position i is the category at LsaOrder[i], not AuditEventType value i,
                    // because the two orders differ.
                    for (int i = 0; i < info.MaximumAuditEventCount; i++)
                    {
                        uint flags = (uint)Marshal.ReadInt32(info.EventAuditingOptions, i * 4);
                        AuditEventOption option = AuditEventOption.None;
                        // With AuditingMode false every category reads None whatever its flags
                        // say; with it true, flags 3 give Success | Failure and flags 2 give
                        // Failure alone.
                        if (info.AuditingMode && (flags & POLICY_AUDIT_EVENT_SUCCESS) != 0)
                            option |= AuditEventOption.Success;
                        if (info.AuditingMode && (flags & POLICY_AUDIT_EVENT_FAILURE) != 0)
                            option |= AuditEventOption.Failure;
                        result[LsaOrder[i]] = option;
                    }
                    return result;
                }
                finally
                {
                    // Runs even when reading throws, so the LSA-allocated buffer is always
                    // returned.
                    LsaFreeMemory(buffer);
                }
            }
        }

        public void Dispose()
        {
            // Zeroing the handle makes a repeated Dispose do nothing, and SuppressFinalize stops
            // the finalizer from closing it again.
            if (handle != IntPtr.Zero)
            {
                LsaClose(handle);
                handle = IntPtr.Zero;
            }
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Closes the handle only when Dispose never ran.
        /// </summary>
        ~AuditPolicy()
        {
            if (handle != IntPtr.Zero)
                LsaClose(handle);
        }
    }
}
