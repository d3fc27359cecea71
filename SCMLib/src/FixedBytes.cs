/*
 * Wraps a byte array that is marshaled inline as exactly six bytes.
 */
using System.Runtime.InteropServices;


[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
internal struct FixedBytes
{
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
    public byte[] Data;

    public FixedBytes(byte[] groupMembers)
    {
        this.Data = groupMembers;
    }
}
