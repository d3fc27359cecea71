/*
 * Declares Netapi32 entry points for querying users, groups, local groups and workstation info,
 * plus a helper that turns a returned status code into an exception. The query functions return
 * their results as native buffers through out IntPtr; the caller reads these with Marshal and then
 * releases them with NetApiBufferFree. ThrowIfError is meant to be called on each returned status
 * before the buffer is used.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.ComponentModel;
using SCMLib.DataCollecting;
using SCMLib.Common_Files;
using EllaVanLib;
using SCMLib.PermissionsProcessing;

/// <summary>
/// Provides P/Invoke wrappers and some constants definitions for netapi32.dll  from <see href="http://msdn.microsoft.com/en-us/library/bb545671(VS.85).aspx"/>
/// </summary>
static class NetApi
{
    #region Functions
    /// <summary>
    /// CharSet.Unicode with LPWStr passes names as UTF-16, and level selects which structure layout
    /// is written into bufPtr.
    /// </summary>
    [DllImportAttribute("Netapi32", EntryPoint = "NetUserGetInfo", CharSet = CharSet.Unicode)]
    public static extern int NetUserGetInfo([InAttribute()] [MarshalAs(UnmanagedType.LPWStr)] string servername, [InAttribute()] [MarshalAs(UnmanagedType.LPWStr)] string username, int level, out IntPtr bufPtr);

    [DllImportAttribute("Netapi32", EntryPoint = "NetGroupGetInfo", CharSet = CharSet.Unicode)]
    public static extern int NetGroupGetInfo([InAttribute()] [MarshalAs(UnmanagedType.LPWStr)] string servername, [InAttribute()] [MarshalAs(UnmanagedType.LPWStr)] string groupname, int level, out IntPtr bufPtr);

    [DllImportAttribute("Netapi32", EntryPoint = "NetLocalGroupGetInfo", CharSet = CharSet.Unicode)]
    public static extern int NetLocalGroupGetInfo([InAttribute()] [MarshalAs(UnmanagedType.LPWStr)] string servername, [InAttribute()] [MarshalAs(UnmanagedType.LPWStr)] string groupname, int level, out IntPtr bufPtr);

    /// <summary>
    /// Releases a buffer allocated by any of the calls above; it returns a status code and does not
    /// throw.
    /// </summary>
    [DllImportAttribute("Netapi32", EntryPoint = "NetApiBufferFree")]
    public static extern int NetApiBufferFree(IntPtr Buffer);

    /// <summary>
    /// Paged enumeration: entriesread counts entries in this buffer, totalentries counts those
    /// available, and resume_handle carries the position between calls, starting at 0.
    /// </summary>
    [DllImportAttribute("Netapi32", EntryPoint = "NetLocalGroupEnum", CharSet = CharSet.Unicode)]
    public static extern int NetLocalGroupEnum([InAttribute()][MarshalAs(UnmanagedType.LPWStr)] string servername, int level, out IntPtr bufPtr, int prefmaxlen, out int entriesread, out int totalentries, ref int resume_handle);

    [DllImportAttribute("Netapi32", EntryPoint = "NetUserEnum", CharSet = CharSet.Unicode)]
    public static extern int NetUserEnum([InAttribute()][MarshalAs(UnmanagedType.LPWStr)] string servername, int level, int filter, out IntPtr bufPtr, int prefmaxlen, out int entriesread, out int totalentries, ref int resume_handle);

    /// <summary>
    /// Uses the same paging contract as NetLocalGroupEnum, listing the members of the group named
    /// by localgroupname.
    /// </summary>
    [DllImportAttribute("Netapi32", EntryPoint = "NetLocalGroupGetMembers", CharSet = CharSet.Unicode)]
    public static extern int NetLocalGroupGetMembers([InAttribute()][MarshalAs(UnmanagedType.LPWStr)] string servername, [InAttribute()][MarshalAs(UnmanagedType.LPWStr)] string localgroupname, int level, out IntPtr bufptr, int prefmaxlen, out int entriesread, out int totalentries, ref int resumehandle);

    [DllImport("Netapi32", EntryPoint = "NetWkstaGetInfo", CharSet = CharSet.Unicode)]
    private static extern int NetWkstaGetInfo([In] [MarshalAs(UnmanagedType.LPWStr)] string serverName, int level, out IntPtr bufPtr);

    #endregion Functions

    /// <summary>
    /// Throws a Win32Exception carrying the error code when it is not a success code.
    /// </summary>
    public static void ThrowIfError(int theLastError)
    {
        // Any status other than ERROR_SUCCESS is treated as a failure, including statuses that
        // only mean more data is available.
        if (theLastError != (int)EllaVanLib.Common_Files.Errors.ERROR_SUCCESS)
        {
            Win32Exception exc = new Win32Exception(theLastError);
            // Stores the raw code under "Err" so handlers can read it without parsing the message
            // text.
            exc.Data["Err"] = theLastError;
            throw exc;
        }
    }
}
