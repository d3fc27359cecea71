using System.Runtime.InteropServices;

namespace Win32Unicode
{
    /// <summary>
    /// TOKEN_PRIVILEGES with one privilege; a class, so a call passes it by reference as the API expects.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class TOKEN_PRIVILEGES
    {
        public int PrivilegeCount;
        public LUID Luid;
        public int Attributes;
    }
}
