using System;

namespace SCMLib
{
    /// <summary>
    /// What a profile monitors (mi...) and which file-system operations the audit watches (Mon_...).
    /// The profile versions share these values, so a cast between them keeps the meaning.
    /// </summary>
    [Flags]
    public enum Mon_Info
    {
        none = 0,
        miGeneral = 0x1,
        miInsPr = 0x2,
        miStartup = 0x4,
        miDrivServ = 0x8,
        miHardware = 0x10,
        miLUG = 0x20,
        miRegistry = 0x40,
        miScheduledTasks = 0x80,
        miIIS = 0x100,
        miDNS = 0x200,
        err = 0x400,
        Mon_Create = 0x1000,
        Mon_Read = 0x2000,
        Mon_Write = 0x4000,
        Mon_Delete = 0x8000,
        Mon_ChangePerm = 0x10000,
        Mon_TakeOwnership = 0x20000,
        Mon_Integrity = 0x40000
    }
}

namespace SCMLib.TaskInfo.Version0
{
    [Flags]
    public enum Mon_Info
    {
        none = 0,
        miGeneral = 0x1,
        miInsPr = 0x2,
        miStartup = 0x4,
        miDrivServ = 0x8,
        miHardware = 0x10,
        miLUG = 0x20,
        miRegistry = 0x40,
        miScheduledTasks = 0x80,
        miIIS = 0x100,
        miDNS = 0x200,
        err = 0x400
    }
}

namespace SCMLib.TaskInfo.Version1
{
    [Flags]
    public enum Mon_Info
    {
        none = 0,
        miGeneral = 0x1,
        miInsPr = 0x2,
        miStartup = 0x4,
        miDrivServ = 0x8,
        miHardware = 0x10,
        miLUG = 0x20,
        miRegistry = 0x40,
        miScheduledTasks = 0x80,
        miIIS = 0x100,
        miDNS = 0x200,
        err = 0x400
    }
}
