/*
 * Reads and writes per-subcategory audit settings of the local machine through the advapi32 audit
 * API. Reading copies the native array into managed structs and then frees it. Writing builds one
 * struct per subcategory GUID, all with the same option. Both throw Win32Exception with the last
 * Win32 error when the native call fails.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using static EllaVanLib.Audit.Policy;

namespace SCMLib.Win32Api
{
    /// <summary>
    /// The granular (subcategory) audit policy of this computer, read and written through advapi32.
    /// </summary>
    public class GranularPolicy
    {
        /// <summary>
        /// AuditSetSystemPolicy reads an AuditingInformation of 0 as "leave unchanged", so turning
        /// auditing off needs this explicit flag instead.
        /// </summary>
        private const int POLICY_AUDIT_EVENT_NONE = 4;

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool AuditQuerySystemPolicy(Guid[] pSubCategoryGuids, uint policyCount, out IntPtr ppAuditPolicy);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool AuditSetSystemPolicy(AUDIT_POLICY_INFORMATION[] pAuditPolicy, uint policyCount);

        [DllImport("advapi32.dll")]
        private static extern void AuditFree(IntPtr buffer);

        /// <summary>
        /// Returns one entry per GUID, in the order of subcategories; the native buffer is freed
        /// even when marshaling throws.
        /// </summary>
        public AuditPolicyInformationCollection GetAuditSubcategoryInformation(Guid[] subcategories)
        {
            IntPtr buffer;
            if (!AuditQuerySystemPolicy(subcategories, (uint)subcategories.Length, out buffer))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            try
            {
                AuditPolicyInformationCollection result = new AuditPolicyInformationCollection();
                int size = Marshal.SizeOf(typeof(AUDIT_POLICY_INFORMATION));
                for (int i = 0; i < subcategories.Length; i++)
                {
                    // The native result is a contiguous array, so entry i starts at buffer + i *
                    // size; with a 36-byte struct, entry 2 is read at offset 72.
                    AUDIT_POLICY_INFORMATION info = (AUDIT_POLICY_INFORMATION)Marshal.PtrToStructure(new IntPtr(buffer.ToInt64() + i * size), typeof(AUDIT_POLICY_INFORMATION));
                    // Keeps only the bits SuccessAndFailure has, dropping any other flag bits the
                    // system reports.
                    info.AuditingInformation &= AuditEventOption.SuccessAndFailure;
                    result.Add(info);
                }
                return result;
            }
            finally
            {
                AuditFree(buffer);
            }
        }

        /// <summary>
        /// Sets the subcategories to exactly the given option (None turns their auditing off).
        /// </summary>
        public virtual void SetAuditSubcategoryInformation(AuditEventOption option, Guid[] subcategories)
        {
            AUDIT_POLICY_INFORMATION[] policies = new AUDIT_POLICY_INFORMATION[subcategories.Length];
            for (int i = 0; i < subcategories.Length; i++)
            {
                policies[i].AuditSubCategoryGuid = subcategories[i];
                // None is mapped to POLICY_AUDIT_EVENT_NONE and every other option passes through
                // unchanged; AuditCategoryGuid is left empty.
                policies[i].AuditingInformation = option == AuditEventOption.None ? (AuditEventOption)POLICY_AUDIT_EVENT_NONE : option;
            }
            if (!AuditSetSystemPolicy(policies, (uint)policies.Length))
                throw new Win32Exception(Marshal.GetLastWin32Error());
        }
    }
}
