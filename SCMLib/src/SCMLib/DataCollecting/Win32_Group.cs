/*
 * Reads a server's local groups and their members through netapi32 and turns them into account
 * objects for the snapshot. EnumLocalGroups pages through NetLocalGroupEnum and yields one
 * Win32_Group per entry. Each group's constructor looks up the group's SID and fills its path.
 * GetMembers pages through NetLocalGroupGetMembers and wraps each member SID in a Member. Both
 * enumerators are lazy: no native call runs and no error is thrown until the caller iterates. In
 * both, every native buffer is copied into managed values and freed before anything is yielded.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Principal;
using SCMLib.ServerAnalysis;

namespace SCMLib.DataCollecting
{
    /// <summary>
    /// A local group of a server as the snapshot records it (the WMI class Win32_Group), read
    /// through netapi32 (NetLocalGroupEnum, NetLocalGroupGetMembers).
    /// </summary>
    public class Win32_Group : Win32_Account
    {
        public const string Class = "Win32_Group";

        private readonly ServerData server;

        /// <summary>
        /// Must match the native LOCALGROUP_INFO_1 (two string pointers), because Marshal.SizeOf of
        /// this struct is the stride between entries in the returned buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct LOCALGROUP_INFO_1
        {
            [MarshalAs(UnmanagedType.LPWStr)] public string lgrpi1_name;
            [MarshalAs(UnmanagedType.LPWStr)] public string lgrpi1_comment;
        }

        /// <summary>
        /// A member of a group, named by its SID.
        /// </summary>
        private sealed class Member : Win32_Account
        {
            /// <summary>
            /// A member built only from its SID, with the name resolved through the translator in
            /// the base class; FillPath uses Win32_Account as the class name.
            /// </summary>
            public Member(ServerData server, SecurityIdentifier sid, IIdentityTranslator it)
                : base(server, sid, it)
            {
                FillPath(server);
            }

            protected override string className
            {
                get { return "Win32_Account"; }
            }
        }

        public Win32_Group(ServerData server, string groupName, string comment, ErrorHandlerWithPredefinedProvider handler)
            : base(server, groupName)
        {
            this.server = server;
            Description = comment;
            // If the SID lookup fails, the error goes to the handler and the group is still built
            // and given a path; this constructor then leaves SID unset.
            try
            {
                SID = WindowsAccountApi.GetSidForAccount(server.ServerName, Caption);
            }
            catch (Exception e)
            {
                handler(e.Message, ServerInfoProvider.GetVaildErrorCodeFromException(e));
            }
            FillPath(server);
        }

        protected override string className
        {
            get { return Class; }
        }

        /// <summary>
        /// The local groups of the server; a failure to read one group goes to the handler.
        /// </summary>
        public static IEnumerable<Win32_Group> EnumLocalGroups(ServerData serverData, ErrorHandlerWithPredefinedProvider handler)
        {
            IntPtr bufptr;
            int er = 0, tr = 0, resume = 0;
            int size = Marshal.SizeOf(typeof(LOCALGROUP_INFO_1));
            do
            {
                // Level 1 returns name and comment; -1 lets the API allocate a buffer large enough
                // for all entries. er receives the count read and tr the total. ThrowIfError
                // throws out of the caller's foreach, not out of the call to this method.
                NetApi.ThrowIfError(NetApi.NetLocalGroupEnum(serverData.ServerName, 1, out bufptr, -1, out er, out tr, ref resume));
                List<LOCALGROUP_INFO_1> infos = new List<LOCALGROUP_INFO_1>();
                try
                {
                    // Entry i starts at bufptr + i * size. PtrToStructure copies the strings into
                    // managed memory, so the buffer can be freed before the groups are built.
                    for (int i = 0; i < er; i++)
                        infos.Add((LOCALGROUP_INFO_1)Marshal.PtrToStructure(new IntPtr((long)bufptr + i * size), typeof(LOCALGROUP_INFO_1)));
                }
                finally
                {
                    NetApi.NetApiBufferFree(bufptr);
                }
                foreach (LOCALGROUP_INFO_1 info in infos)
                    yield return new Win32_Group(serverData, info.lgrpi1_name, info.lgrpi1_comment, handler);
            } while (er < tr);
        }

        /// <summary>
        /// The members of the group, each named through the translator; a member whose name
        /// cannot be had goes to the handler.
        /// </summary>
        public IEnumerable<Win32_Account> GetMembers(ErrorHandlerWithPredefinedProvider handler, IIdentityTranslator it)
        {
            IntPtr bufptr;
            int er = 0, tr = 0, resume = 0;
            do
            {
                // Level 0 entries each hold a single pointer to a SID, so the stride is
                // IntPtr.Size.
                NetApi.ThrowIfError(NetApi.NetLocalGroupGetMembers(server.ServerName, Name, 0, out bufptr, -1, out er, out tr, ref resume));
                List<SecurityIdentifier> sids = new List<SecurityIdentifier>();
                try
                {
                    for (int i = 0; i < er; i++)
                        sids.Add(new SecurityIdentifier(Marshal.ReadIntPtr(new IntPtr((long)bufptr + i * IntPtr.Size))));
                }
                finally
                {
                    NetApi.NetApiBufferFree(bufptr);
                }
                foreach (SecurityIdentifier sid in sids)
                {
                    Win32_Account member = null;
                    // A member that cannot be built is reported and skipped, and the remaining
                    // members are still returned.
                    try
                    {
                        member = new Member(server, sid, it);
                    }
                    catch (Exception e)
                    {
                        handler(e.Message, ServerInfoProvider.GetVaildErrorCodeFromException(e));
                    }
                    if (member != null)
                        yield return member;
                }
            } while (er < tr);
        }
    }
}
