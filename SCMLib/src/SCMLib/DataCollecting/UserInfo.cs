/*
 * Managed layout of the USER_INFO_20 record that netapi32 fills; the fields are marshalled in
 * declared order, so their order and types must match the native structure.
 */
using System.Runtime.InteropServices;

namespace SCMLib.DataCollecting
{
    /// <summary>
    /// USER_INFO_20 of netapi32 NetUserGetInfo.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public class UserInfo
    {
        [MarshalAs(UnmanagedType.LPWStr)] public string usri20_name;
        [MarshalAs(UnmanagedType.LPWStr)] public string usri20_full_name;
        [MarshalAs(UnmanagedType.LPWStr)] public string usri20_comment;
        /// <summary>
        /// Bits of this word are the UserFlags values.
        /// </summary>
        public int usri20_flags;
        public int usri20_user_id;
    }
}
