partial class RegistryKeyInfo
{
    /// <summary>
    /// Object path of an installed-software record: server, name, label, location, class and an
    /// optional tail.
    /// </summary>
    private static string GetDataType()
    {
        return @"\\{0}\root\directory\SoftwareInventory:{4}.Name='{1}',Description='{2}',InstallationLocation='{3}'{5}";
    }
}
