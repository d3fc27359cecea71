using System;

namespace SCMLib
{
    /// <summary>
    /// Registry access rights as they are shown in reports (the RegistryRights bits).
    /// </summary>
    [Flags]
    public enum LocalizableRegistryRights
    {
        QueryValues = 0x0001,
        SetValue = 0x0002,
        CreateSubKey = 0x0004,
        EnumerateSubKeys = 0x0008,
        Notify = 0x0010,
        CreateLink = 0x0020,
        Delete = 0x00010000,
        ReadPermissions = 0x00020000,
        ChangePermissions = 0x00040000,
        TakeOwnership = 0x00080000
    }
}
