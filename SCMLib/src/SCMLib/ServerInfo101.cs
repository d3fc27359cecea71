using System.Runtime.InteropServices;

namespace SCMLib
{
    /// <summary>
    /// SERVER_INFO_101 of netapi32: platform, name, version and type of a server.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ServerInfo101
    {
        public int sv101_platform_id;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string sv101_name;
        public int sv101_version_major;
        public int sv101_version_minor;
        public int sv101_type;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string sv101_comment;
    }
}
