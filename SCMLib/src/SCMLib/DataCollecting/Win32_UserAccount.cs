/*
 * Builds user-account records for a server, either from an ADSI user object or by name through the
 * NetApi user calls. Each attribute is kept in the inherited values table behind a read-only
 * property with a private setter. Both constructors reset the SID fields first and read account
 * flags only for local accounts. They end with FillPath in a finally block. EnumLocalUsers pages
 * through NetUserEnum and builds one account per returned name, so each yielded item makes a
 * further NetUserGetInfo call. SidChangeRid derives a user's SID by overwriting the last
 * subauthority of a domain SID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SCMLib.ServerAnalysis;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.DirectoryServices;
using System.Diagnostics;

using ActiveDs;
using EllaVanLib;

namespace SCMLib.DataCollecting
{
    public partial class Win32_UserAccount : Win32_Account
    {
        public const string ClassName = "Win32_UserAccount";
        public const string Class = ClassName;

        /// <summary>
        /// ADSI-based constructor: attributes come from the IADsUser object and its
        /// userAccountControl value. The SID stays null here because InitializeSID clears it and
        /// nothing below sets it.
        /// </summary>
        public Win32_UserAccount(ServerData server, IADsUser user)
            : base(server, user)
        {
            InitializeSID();
            try
            {
                // For non-local accounts only the base data, the reset SID fields and FillPath are
                // applied, so the flag-based properties below are never stored for them.
                if (!LocalAccount)
                    return;

                UserFlags accountControl = (UserFlags)user.Get("userAccountControl");

                // The mask keeps only the account-type bits of the control value and drops every
                // other flag before it is stored as AccountType.
                SetAccountType((int)(accountControl & (UserFlags.NormalAccount | UserFlags.TempDuplicateAccount | UserFlags.WorkstationTrustAccount | UserFlags.InterdomainTrustAccount | UserFlags.ServerTrustAccount)));
                SetFullName(user.FullName);
                SetDisabled(user.AccountDisabled);
                SetLockout(user.IsAccountLocked);
                // The flags record a restriction, so each of these three properties is true when
                // its bit is clear.
                SetPasswordChangeable((accountControl & UserFlags.PasswdCantChange) != UserFlags.PasswdCantChange);
                SetPasswordExpires((accountControl & UserFlags.PasswdExpiresNever) != UserFlags.PasswdExpiresNever);
                SetPasswordRequired((accountControl & UserFlags.PasswdNotReqd) != UserFlags.PasswdNotReqd);
            }
            finally
            {
                FillPath(server);
            }
        }

        /// <summary>
        /// Name-based constructor: for local accounts the data is read with NetUserGetInfo at level
        /// 20. For other accounts the caller-supplied sid, possibly null, is used unchanged.
        /// </summary>
        public Win32_UserAccount(ServerData server, string username, SecurityIdentifier sid = null)
            : base(server, username)
        {
            InitializeSID();
            try
            {
                if (!LocalAccount)
                {
                    SID = sid;
                    return;
                }

                IntPtr pInfo;
                // ThrowIfError is applied before the try, so the buffer is freed only when the
                // call succeeded and pInfo was set.
                NetApi.ThrowIfError(NetApi.NetUserGetInfo(server.ServerName, Name, 20, out pInfo));
                try
                {
                    UserInfo userInfo20 = Marshal.PtrToStructure(pInfo, typeof(UserInfo)) as UserInfo;

                    // The administrator SID is built from the server's domain SID so that its last
                    // subauthority can be replaced with the user's RID from usri20_user_id,
                    // producing this user's full SID.
                    SID = SidChangeRid(new SecurityIdentifier(WellKnownSidType.AccountAdministratorSid, server.AccountDomainSid), userInfo20.usri20_user_id);
                    // The account counts as local again if the derived SID has no domain part or
                    // its domain matches the server's.
                    LocalAccount = SID.AccountDomainSid == null || server.AccountDomainSid.IsEqualDomainSid(SID);
                    this.Description = userInfo20.usri20_comment;


                    SetFullName(userInfo20.usri20_full_name);

                    UserFlags flags = (UserFlags)userInfo20.usri20_flags;
                    SetAccountType((int)(flags & (UserFlags.NormalAccount | UserFlags.TempDuplicateAccount | UserFlags.WorkstationTrustAccount | UserFlags.InterdomainTrustAccount | UserFlags.ServerTrustAccount)));
                    SetDisabled((flags & UserFlags.AccountDisable) == UserFlags.AccountDisable);
                    SetLockout((flags & UserFlags.Lockout) == UserFlags.Lockout);
                    SetPasswordChangeable((flags & UserFlags.PasswdCantChange) != UserFlags.PasswdCantChange);
                    SetPasswordExpires((flags & UserFlags.PasswdExpiresNever) != UserFlags.PasswdExpiresNever);
                    SetPasswordRequired((flags & UserFlags.PasswdNotReqd) != UserFlags.PasswdNotReqd);
                }
                finally
                {
                    NetApi.NetApiBufferFree(pInfo);
                }
            }
            finally
            {
                FillPath(server);
            }
        }
        /// <summary>
        /// Always uses the NetApi enumeration. The handler is passed along but the enumerator does
        /// not read it.
        /// </summary>
        public static IEnumerable<Win32_UserAccount> EnumLocalUsers(ServerData serverData, ErrorHandler handler)
        {
            return EnumLocalUsersNetwork(serverData, handler);
        }
        private static IEnumerable<Win32_UserAccount> EnumLocalUsersDirectoryServices(ServerData serverData, ErrorHandler handler)
        {
            using (DirectoryEntry root = new DirectoryEntry(@"WinNT://" + serverData.ServerName))
            {
                Win32_UserAccount account;

                foreach (DirectoryEntry child in root.Children)
                {
                    using (child)
                    {
                        account = null;
                        try
                        {
                            if (child.NativeObject is IADsUser)
                            {
                                account = new Win32_UserAccount(serverData, child.NativeObject as IADsUser);
                            }
                            else
                            {
                                continue;
                            }
                        }
                        catch (Exception e)
                        {
                            // Failures carrying either of these two error codes are skipped
                            // silently. Any other failure is traced with the server name, and in
                            // every case the entry is skipped.
                            if ((!e.Data.Contains("ERRORCODE") || ((int)e.Data["ERRORCODE"] != 2221 && (int)e.Data["ERRORCODE"] != 1332)))  // User not found Account does not exist
                            {
                                string msg = string.Format("{0}{1}. Server = {2}", Environment.NewLine, e.ToString(), serverData.ServerName);
                                Trace.TraceError(msg);
                            }
                            continue;
                        }
                        yield return account;
                    }
                }
            }
        }
        /// <summary>
        /// Runs lazily, so no NetApi call happens until the caller starts iterating. Leaving the
        /// loop early still frees the current buffer through the finally block.
        /// </summary>
        private static IEnumerable<Win32_UserAccount> EnumLocalUsersNetwork(ServerData serverData, ErrorHandler handler)
        {
            IntPtr bufptr;

            int er = 0, tr = 0, resume = 0;
            do
            {
                // resume carries the enumeration position between calls. er receives the count
                // read in this call and tr the total reported.
                NetApi.ThrowIfError(NetApi.NetUserEnum(serverData.ServerName, 0, 2, out bufptr, -1, out er, out tr, ref resume));
                try
                {
                    // Each record is read as one pointer-sized field holding a Unicode name. The
                    // name is then passed to the name-based constructor, which queries the user
                    // again.
                    for (int i = 0; i < er; i++)
                        yield return new Win32_UserAccount(serverData, Marshal.PtrToStringUni(Marshal.ReadIntPtr(new IntPtr((long)bufptr + i * IntPtr.Size))));
                }
                finally
                {
                    // Only the page buffer is freed here. The name strings were already copied
                    // into managed strings.
                    NetApi.NetApiBufferFree(bufptr);
                }
            } while (er < tr);
        }

        /// <summary>
        /// Run by both constructors before any other data is set, so the SID is null unless a later
        /// step assigns it.
        /// </summary>
        void InitializeSID()
        {
            SetSIDType(1);
            SetStatus("<status>");
            SID = null;
        }
        protected override string className
        {
            get { return ClassName; }
        }

        /// <summary>
        /// A name of the form "PC\bob" is looked up as "bob" on computer "PC". A plain "bob" is
        /// looked up on the server itself, and any parts after the second are ignored.
        /// </summary>
        public static bool Exists(ServerData server, string username)
        {
            string[] lst = username.Split(@"\".ToCharArray());
            string computerName = lst.Length == 1 ? server.ServerName : lst[0];
            if (lst.Length > 1)
                username = lst[1];
            IntPtr info;
            int result = NetApi.NetUserGetInfo(computerName, username, 23, out info);
            // The buffer is allocated only on success, so it is freed only when the result is
            // zero.
            if (result == 0)
                NetApi.NetApiBufferFree(info);
            return result == 0;
        }

        /// <summary>
        /// Works on an unmanaged copy of the SID's binary form because the subauthority helpers
        /// take a raw SID pointer. The copy is released in the finally block after the new
        /// SecurityIdentifier has been built from it.
        /// </summary>
        public static SecurityIdentifier SidChangeRid(SecurityIdentifier sid, int newRid)
        {
            byte[] bArr = new byte[sid.BinaryLength];
            sid.GetBinaryForm(bArr, 0);
            IntPtr pSid = Marshal.AllocHGlobal(bArr.Length);
            try
            {
                Marshal.Copy(bArr, 0, pSid, bArr.Length);
                // The count minus one is the index of the last subauthority, which is the slot
                // whose value gets overwritten.
                int count = Marshal.ReadInt32(AdvApiWrapper.GetSidSubAuthorityCount(pSid)) - 1;
                Marshal.WriteInt32(AdvApiWrapper.GetSidSubAuthority(pSid, count), newRid);
                return new SecurityIdentifier(pSid);
            }
            finally
            {
                Marshal.FreeHGlobal(pSid);
            }
        }

        /// <summary>
        /// Hash and equality both come from ToString, so two instances with the same string form
        /// are treated as one key in sets and dictionaries.
        /// </summary>
        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }
        public override bool Equals(object obj)
        {
            return obj != null && ToString().Equals(obj.ToString());
        }

        /// <summary>
        /// These getters cast straight from the values table, so they rely on the matching setter
        /// having run for this instance.
        /// </summary>
        public int AccountType
        {
            get { return (int)values["AccountType"]; }
        }
        private void SetAccountType(int value)
        {
            values["AccountType"] = value;
        }

        public bool Disabled
        {
            get { return (bool)values["Disabled"]; }
        }
        private void SetDisabled(bool value)
        {
            values["Disabled"] = value;
        }

        public string FullName
        {
            get { return values["FullName"] as string; }
        }
        private void SetFullName(string value)
        {
            values["FullName"] = value;
        }

        public bool Lockout
        {
            get { return (bool)values["Lockout"]; }
        }

        private void SetLockout(bool value)
        {
            values["Lockout"] = value;
        }

        public bool PasswordChangeable
        {
            get { return (bool)values["PasswordChangeable"]; }
        }

        private void SetPasswordChangeable(bool value)
        {
            values["PasswordChangeable"] = value;
        }

        public bool PasswordExpires
        {
            get { return (bool)values["PasswordExpires"]; }
        }

        private void SetPasswordExpires(bool value)
        {
            values["PasswordExpires"] = value;
        }

        /// <summary>
        /// Indicates whether the user’s password is required.
        /// </summary>
        public bool PasswordRequired
        {
            get { return (bool)values["PasswordRequired"]; }
        }

        private void SetPasswordRequired(bool value)
        {
            values["PasswordRequired"] = value;
        }

        public byte SIDType
        {
            get { return (byte)values["SIDType"]; }
        }

        private void SetSIDType(byte value)
        {
            values["SIDType"] = value;
        }

        public string Status
        {
            get { return values["Status"] as string; }
        }

        private void SetStatus(string value)
        {
            values["Status"] = value;
        }
    }
}
