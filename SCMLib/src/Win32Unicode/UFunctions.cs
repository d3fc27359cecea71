/*
 * Declares native calls for opening the current process's access token; GetCurrentProcess returns
 * a pseudo-handle, and the token handle that OpenProcessToken returns must be released with
 * CloseHandle.
 */
using System;
using System.Runtime.InteropServices;

namespace Win32Unicode
{
    /// <summary>
    /// kernel32 and advapi32 process-token calls.
    /// </summary>
    public static class UFunctions
    {
        [DllImport("kernel32.dll")]
        public static extern IntPtr GetCurrentProcess();

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr hObject);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool OpenProcessToken(IntPtr processHandle, ACCESS_MASK desiredAccess, out IntPtr tokenHandle);
    }
}
