using System.Collections.Generic;

namespace SCMLib.Win32Api
{
    /// <summary>
    /// The subcategory settings one query returned, in the order asked for.
    /// </summary>
    public class AuditPolicyInformationCollection : List<AUDIT_POLICY_INFORMATION>
    {
    }
}
