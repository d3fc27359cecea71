using System;
using System.Runtime.InteropServices;
using static EllaVanLib.Audit.Policy;

namespace SCMLib.Win32Api
{
    /// <summary>
    /// AUDIT_POLICY_INFORMATION of advapi32: the audit setting of one subcategory.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct AUDIT_POLICY_INFORMATION
    {
        public Guid AuditSubCategoryGuid;
        public AuditEventOption AuditingInformation;
        public Guid AuditCategoryGuid;
    }
}
