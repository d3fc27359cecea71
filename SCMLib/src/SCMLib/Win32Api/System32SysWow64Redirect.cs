using System;
using System.Runtime.InteropServices;

namespace SCMLib.Win32Api
{
    /// <summary>
    /// File-system redirection of a 32-bit process on 64-bit Windows (kernel32).
    /// </summary>
    public static class System32SysWow64Redirect
    {
        [DllImport("kernel32.dll", EntryPoint = "Wow64DisableWow64FsRedirection", SetLastError = true)]
        public static extern bool Wow64DisableWow64FsRedirect(ref IntPtr oldValue);
    }
}
