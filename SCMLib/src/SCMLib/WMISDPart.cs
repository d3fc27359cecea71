namespace SCMLib
{
    /// <summary>
    /// The parts of a security descriptor reported as separate changed properties.
    /// </summary>
    public enum WMISDPart
    {
        /// <summary>Owner and primary group.</summary>
        WMISDP_ACLNonSD,
        /// <summary>The access list (DACL).</summary>
        WMISDAccessPermission,
        /// <summary>The audit list (SACL).</summary>
        WMISDP_SACL
    }
}
