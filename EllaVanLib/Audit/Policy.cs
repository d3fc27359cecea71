using System;

namespace EllaVanLib.Audit
{
    /// <summary>
    /// Names of the legacy audit policy kept by the LSA: the categories, the audit option of a
    /// category and the rights the policy object is opened with.
    /// </summary>
    public static class Policy
    {
        /// <summary>
        /// Audit setting of one category or subcategory: which outcomes are written to the Security log.
        /// Callers spell the success flag two ways (Success, SuccessAudit); both are the same value.
        /// </summary>
        [Flags]
        public enum AuditEventOption
        {
            None = 0,
            Success = 1,
            SuccessAudit = Success,
            Failure = 2,
            SuccessAndFailure = Success | Failure
        }

        /// <summary>
        /// The legacy audit categories in the order of SCMLib's AuditPolicyList, whose positions
        /// callers cast to this type (AuditPolicy maps them to the LSA's order).
        /// </summary>
        public enum AuditEventType
        {
            AuditCategoryDetailedTracking = 0,
            AuditCategoryObjectAccess,
            AuditCategoryPrivilegeUse,
            AuditCategorySystem,
            AuditCategoryAccountLogon,
            AuditCategoryAccountManagement,
            AuditCategoryLogon,
            AuditCategoryPolicyChange,
            AuditCategoryDirectoryServiceAccess
        }

        /// <summary>
        /// Access rights asked for when the LSA policy object of a computer is opened.
        /// </summary>
        [Flags]
        public enum AccessMask : uint
        {
            POLICY_VIEW_AUDIT_INFORMATION = 0x00000002,
            POLICY_SET_AUDIT_REQUIREMENTS = 0x00000100
        }
    }
}
