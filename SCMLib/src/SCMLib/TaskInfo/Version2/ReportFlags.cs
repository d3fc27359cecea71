namespace SCMLib.TaskInfo.Version2
{
    /// <summary>
    /// One kind of configuration a profile audits and reports; AuditType holds a set of them.
    /// </summary>
    public enum ReportFlags
    {
        None,
        General,
        Hardware,
        Software,
        Startup,
        Services,
        LUG,
        ScheduledTasks,
        IIS,
        DNSConfiguration,
        DNSResource,
        RegistryGeneral,
        RegistryFileSharing,
        RegistryImportantServices,
        RegistryOSSecurity,
        RegistryPatches,
        RegistryRemoteDesktop,
        RegistrySecurity,
        RegistryStartupAutorun,
        RegistryUSBDevices,
        RegistryWindowsFirewall
    }
}
