/*
 * Declares two netapi32 entry points: NetServerGetInfo fills bufPtr with a buffer that the caller
 * releases through NetApiBufferFree, and both return a status code.
 */
using System;
using System.Runtime.InteropServices;

namespace SCMLib
{
    /// <summary>
    /// netapi32 calls for server information.
    /// </summary>
    public static class NetApiWrapper
    {
        [DllImport("Netapi32.dll", CharSet = CharSet.Unicode)]
        public static extern int NetServerGetInfo(string serverName, uint level, out IntPtr bufPtr);

        [DllImport("Netapi32.dll")]
        public static extern int NetApiBufferFree(IntPtr buffer);
    }
}
