using System;

namespace SCMLib.Win32Api
{
    /// <summary>
    /// Registry key access rights (REGSAM) asked for when a key is opened.
    /// </summary>
    [Flags]
    public enum REGSAM : uint
    {
        KEY_QUERY_VALUE = 0x0001,
        KEY_ENUMERATE_SUB_KEYS = 0x0008,
        KEY_WOW64_64KEY = 0x0100,
        KEY_WOW64_32KEY = 0x0200,
        KEY_READ = 0x20019,
        KEY_EXECUTE = 0x20019,
        ACCESS_SYSTEM_SECURITY = 0x01000000,
        MAXIMUM_ALLOWED = 0x02000000
    }
}
