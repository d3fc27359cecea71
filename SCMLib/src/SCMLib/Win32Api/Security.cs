/*
 * Gathers security P/Invoke declarations and helpers: native calls that read and set security
 * descriptors, enums matching their Win32 constants, a SECURITY_ATTRIBUTES layout for
 * RegCreateKeyEx, a routine that enables a named privilege in the current process token, and one
 * that rewrites domain SIDs in a registry key's SDDL as account names. The SDDL rewrite works by
 * regex: it collects the matches, translates them in match order, then substitutes the names back
 * in that same order.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text.RegularExpressions;
namespace SCMLib.Win32Api {

	/// <summary>
	/// Contains information about access rights, used in Win32 functions/structure a priori
	/// </summary>
	public static class Security	{

    #region Native Win32 Declarations

	/// <summary>
	/// owner and group are SIDs as byte arrays, and dacl and sacl point to native ACLs; only the
	/// parts flagged in securityInformation are applied. Returns a Win32 error code, 0 on success.
	/// </summary>
	[DllImport("ADVAPI32",EntryPoint="SetSecurityInfo", CharSet=CharSet.Unicode, SetLastError=true)]
	public extern static 
	int SetSecurityInfo(IntPtr handle, 
							SE_OBJECT_TYPE objectType,
							SecurityInfo securityInformation,
							byte[] owner,
							byte[] group,
							IntPtr dacl,
							IntPtr sacl);

	[DllImport("ADVAPI32",EntryPoint="SetNamedSecurityInfo", CharSet=CharSet.Unicode, SetLastError=true)]
	public extern static 
	int SetNamedSecurityInfo(string pObjectName, 
							SE_OBJECT_TYPE objectType,
							SecurityInfo securityInformation,
							byte[] owner,
							byte[] group,
							IntPtr dacl,
							IntPtr sacl);

	[DllImport("ADVAPI32", CharSet=CharSet.Unicode, SetLastError=true)]
	public extern static 
	int GetSecurityInfo(IntPtr handle,
						int ObjectType,
						System.Security.AccessControl.SecurityInfos SecurityInfo,
						byte[] ppsidOwner,
						byte[] ppsidGroup,
						byte[] ppDacl,
						byte[] ppSacl,
						out IntPtr ppSecurityDescriptor);

	[DllImport("advapi32",EntryPoint="GetSecurityDescriptorDacl", CharSet=CharSet.Unicode, SetLastError=true)]
	public extern static
	bool GetSecurityDescriptorDacl(byte[] pSecurityDescriptor, 
									out bool lpbDaclPresent, 
									out IntPtr pDacl, 
									out bool lpbDaclDefaulted);

	[DllImport("advapi32",EntryPoint="GetSecurityDescriptorSacl", CharSet=CharSet.Unicode, SetLastError=true)]
	public extern static 
	bool GetSecurityDescriptorSacl(byte[] pSecurityDescriptor, 
									out bool lpbDaclPresent, 
									out IntPtr pDacl, 
									out bool lpbDaclDefaulted);

    #endregion

    	/// <summary>
		/// same as http://msdn.microsoft.com/en-us/library/aa379593(VS.85).aspx
		/// </summary>
		public enum SE_OBJECT_TYPE
		{
            /// <summary>
            /// The values equal the Win32 SE_OBJECT_TYPE numbers, so none may be reordered or
            /// renumbered.
            /// </summary>
            SE_UNKNOWN_OBJECT_TYPE = 0,
            SE_FILE_OBJECT = 1,
            SE_SERVICE = 2,
            SE_PRINTER = 3,
            SE_REGISTRY_KEY = 4,
            SE_LMSHARE = 5,
            SE_KERNEL_OBJECT = 6,
            SE_WINDOW_OBJECT = 7,
            SE_DS_OBJECT = 8,
            SE_DS_OBJECT_ALL = 9,
            SE_PROVIDER_DEFINED_OBJECT = 10,
            SE_WMIGUID_OBJECT = 11,
            SE_REGISTRY_WOW64_32KEY = 12
		}

		/// <summary>
		/// http://msdn.microsoft.com/en-us/library/aa379573.aspx
		/// </summary>
		public enum SecurityInfo : uint
		{
            /// <summary>
            /// Bit flags that can be ORed; the protected variants stop ACEs from inheriting from
            /// the parent, and the unprotected ones allow it.
            /// </summary>
            Owner                        = 0x00000001,
            Group                        = 0x00000002,
            DiscretionaryAcl             = 0x00000004,
            SystemAcl                    = 0x00000008,
            UnprotectedSystemAcl         = 0x10000000,
            UnprotectedDiscretionaryAcl  = 0x20000000,
            ProtectedSystemAcl           = 0x40000000,
            ProtectedDiscretionaryAcl    = 0x80000000,

		}

		#region help for parse SDDLs
		/// <summary>
		/// Replaces each match of strSDDLGroup with group 1, then the next account name from irs,
		/// then group 3. nIndex is captured by the lambda, so the i-th match takes irs[i]. No
		/// pattern passed here has a third group, so group 3 adds an empty string. irs needs at
		/// least as many entries as there are matches.
		/// </summary>
		private static string ReplaceShortSidWithLongAccName(string strInputSDDL, string strSDDLGroup, IdentityReference[] irs) 
		{
			int nIndex = 0;
			return Regex.Replace(strInputSDDL, strSDDLGroup, m => m.Groups[1].Value + irs[nIndex++].Value + m.Groups[3].Value);
		}

        /// <summary>
        /// Takes the full SDDL of rs and replaces domain SIDs (S-1-5-21-...) in plain allow ACEs,
        /// the owner and the group with NT account names.
        /// </summary>
        public static string ConvertShortSDDLSidsToFull(RegistrySecurity rs)
		{
			string strReplaced = rs.GetSecurityDescriptorSddlForm(AccessControlSections.All);
			// Group 1 keeps the ACE text up to the trustee and group 2 is the SID;
			// "A;;0x1f01ff;;;S-1-5-21-123456789-123456789-123456789-1001" becomes
			// "A;;0x1f01ff;;;DOMAIN\name".
			string strAcePattern = @"(A;;.{8}(?:x{2}.{36})?;;;)(S-1-5-21-[0123456789]{9,10}-[0123456789]{9,10}-[0123456789]{9,10}-\d{3,4})";
			ArrayList iRs = new ArrayList();
			foreach (Match mAce in Regex.Matches(strReplaced, strAcePattern))
				iRs.Add(new SecurityIdentifier(mAce.Groups[2].Value).Translate(typeof(System.Security.Principal.NTAccount)));
			strReplaced = ReplaceShortSidWithLongAccName(strReplaced, strAcePattern, (IdentityReference[])iRs.ToArray(typeof(IdentityReference)));
			// The owner and group names come from rs itself, not from the matched text, and the
			// RID group is dropped along with the SID.
			strReplaced = ReplaceShortSidWithLongAccName(strReplaced, @"(O:)S-1-5-21-[0123456789]{9,10}-[0123456789]{9,10}-[0123456789]{9,10}-(\d{3,4})", new IdentityReference[] { rs.GetOwner(typeof(System.Security.Principal.NTAccount)) });
			strReplaced = ReplaceShortSidWithLongAccName(strReplaced, @"(G:)S-1-5-21-[0123456789]{9,10}-[0123456789]{9,10}-[0123456789]{9,10}-(\d{3,4})", new IdentityReference[] { rs.GetGroup(typeof(System.Security.Principal.NTAccount)) });
			return strReplaced;
		}
		#endregion 

		#region help for parse audit
		
		public static void EnablePrivilegeByName(string privName)
		{
			Win32Unicode.TOKEN_PRIVILEGES tp = new Win32Unicode.TOKEN_PRIVILEGES();
			IntPtr hToken;

			if (!Win32Unicode.UFunctions.OpenProcessToken(Win32Unicode.UFunctions.GetCurrentProcess(), Win32Unicode.ACCESS_MASK.GENERIC_ALL, out hToken))
				NetApi.ThrowIfError(Marshal.GetLastWin32Error());

			try
			{
				if (!WindowsAccountApi.LookupPrivilegeValue(null, privName, ref tp.Luid))
					NetApi.ThrowIfError(Marshal.GetLastWin32Error());

				tp.PrivilegeCount=1;
				// Attributes 2 is SE_PRIVILEGE_ENABLED; with PrivilegeCount 1, only this one
				// privilege is changed.
				tp.Attributes=2;

				if (!WindowsAccountApi.AdjustTokenPrivileges(hToken, false, tp, 0, IntPtr.Zero, IntPtr.Zero))
					NetApi.ThrowIfError(Marshal.GetLastWin32Error());
			}
			finally
			{
				// The token handle is closed whether or not the lookup and the adjustment succeed.
				Win32Unicode.UFunctions.CloseHandle(hToken);
			}
		}
	    #endregion

        /// <summary>
        /// Sequential layout orders the private fields, not the properties, so they must stay in
        /// the SECURITY_ATTRIBUTES order nLength_, lpSecurityDescriptor_, bInheritHandle_.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)] 
        public class SecurityAttributes 
            { 
            /// <summary>
            /// Win32 expects nLength to hold the size of the structure in bytes; it starts at 0 and
            /// is left for the caller to set.
            /// </summary>
            private int nLength_=0;

			private byte[] lpSecurityDescriptor_=null;

			private bool bInheritHandle_=false;

            public int nLength
            {
            	get { return nLength_; }
            	set { nLength_ = value; }
            }

            public byte[] lpSecurityDescriptor 
            {
            	get { return lpSecurityDescriptor_; }
            	set { lpSecurityDescriptor_ = value; }
            } 

            public bool bInheritHandle 
            {
            	get { return bInheritHandle_; }
            	set { bInheritHandle_ = value; }
            } 
        } 

	}
}
