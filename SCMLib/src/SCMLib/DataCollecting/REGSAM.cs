/*
 * Flag values for the access mask passed when a registry key is opened or created; members are
 * combined with bitwise OR.
 */
using System;

namespace SCMLib.DataCollecting
{
    /// <summary>
    /// Registry key access rights (REGSAM) asked for when a key is opened.
    /// </summary>
    [Flags]
    public enum REGSAM : uint
    {
        KEY_QUERY_VALUE = 0x0001,
        KEY_SET_VALUE = 0x0002,
        KEY_CREATE_SUB_KEY = 0x0004,
        KEY_ENUMERATE_SUB_KEYS = 0x0008,
        KEY_NOTIFY = 0x0010,
        KEY_CREATE_LINK = 0x0020,
        KEY_WOW64_64KEY = 0x0100,
        KEY_WOW64_32KEY = 0x0200,
        /// <summary>
        /// 0x20019 is READ_CONTROL | KEY_QUERY_VALUE | KEY_ENUMERATE_SUB_KEYS | KEY_NOTIFY, and
        /// KEY_EXECUTE has the same value.
        /// </summary>
        KEY_READ = 0x20019,
        KEY_EXECUTE = 0x20019,
        DELETE = 0x00010000,
        READ_CONTROL = 0x00020000,
        WRITE_DAC = 0x00040000,
        WRITE_OWNER = 0x00080000,
        SYNCHRONIZE = 0x00100000,
        ACCESS_SYSTEM_SECURITY = 0x01000000,
        MAXIMUM_ALLOWED = 0x02000000
    }
}
