/// <summary>
/// Value names of an application's Uninstall key that the software providers read.
/// </summary>
static class ApplicationInformationProvider
{
    public const string SoftwareInstallationRemovalDescriptionValueName = "DisplayName";
    public const string SoftwareInstallationRemovalLocationValueName = "InstallLocation";
    public const string SoftwareInstallationRemovalNoRemoveValueName = "NoRemove";
}
