/*
 * Gives fixed numeric ids to predefined platforms. The numbers start at 2 and must stay in step
 * with TypeList.ini.
 */
namespace sessioninterfaces.ComputerCollectionTypes
{
    /// <summary>
    /// This enum contains Ids of platforms predefined in the TypeList.ini file.
    /// </summary>
    public enum PredefinedPlatform
    {
        GenericSyslog = 2,
        RHEL = 3,
        WindowsComputer = 4,
        WindowsFileShare = 5,
        SQLServerInstance = 6,
        NetAppFiler = 7,
        EMCCelerra = 8
    }
}
