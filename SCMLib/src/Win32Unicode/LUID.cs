using System.Runtime.InteropServices;

namespace Win32Unicode
{
    /// <summary>Locally unique identifier of a privilege.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct LUID
    {
        public uint LowPart;
        public int HighPart;
    }
}
