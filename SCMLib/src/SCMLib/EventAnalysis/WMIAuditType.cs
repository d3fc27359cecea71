namespace SCMLib.EventAnalysis
{
    /// <summary>
    /// Which event-log analysis attributes a change found between two snapshots (the rule's
    /// auditType in the rule set), or what an old-style audit rule looks at. Different callers
    /// spell the same kind differently; each spelling of one kind is an alias of one value.
    /// </summary>
    public enum WMIAuditType
    {
        /// <summary>No event analysis: the change is reported as found.</summary>
        NONE = 0,

        /// <summary>Local users and groups, from the Security log account events.</summary>
        REGISTRY,
        Registry = REGISTRY,

        /// <summary>Installed software, from the installer and Security logs.</summary>
        SOFTWARE,

        /// <summary>Services, from the System log service-control events.</summary>
        SERVICE,
        Service = SERVICE,

        /// <summary>Components whose changes show in the Application and Security logs.</summary>
        COMPONENTS,

        FILESFOLDERS,
        SHARE,

        /// <summary>Changes nobody makes through an audited action: "not applicable" at session start.</summary>
        STATIC,

        /// <summary>The change carries the snapshot's name table as payload.</summary>
        Payloader,

        /// <summary>Registry-backed settings changed by a process (registry object access).</summary>
        Process,
        LocalPolicy,
        PolicyMember,

        /// <summary>Only read access was audited (a changed audit list).</summary>
        Read,

        ObjectType,
        FilePath,
        LinkPath,
        RegistryKey,
        Policy
    }
}
