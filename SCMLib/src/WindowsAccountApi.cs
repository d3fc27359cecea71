/*
 * Static wrappers over advapi32 account lookups. GetSidForAccount and LookupAccountNames each call
 * the API twice: first with empty buffers to learn the needed sizes, then with buffers of those
 * sizes. FormatAccountName builds "domain\account" from a binary SID and falls back to the SID's
 * string form when lookup fails, and FormatAccountNameFromSidString converts a string SID to
 * binary before calling it.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using Win32Unicode;

  /// <summary>
  /// Класс содержит методы доступа к учетным записям Windows.
  /// </summary>
  static class WindowsAccountApi
  {
    /// <summary>
    /// Получить идентификатор безопасности для заданного аккаунта.
    /// </summary>
    /// <param name="sysName">Системное имя</param>
    /// <param name="accountName">Имя аккаунта</param>
    /// <returns>Результирующий идентификатор безопасности</returns>
    public static SecurityIdentifier GetSidForAccount(string sysName, string accountName)
    {
      // Sizes start at zero so the first call fails and writes the required SID size and domain
      // length into these variables.
      int cbSid = 0;
      int cchReferencedDomainName = 0;
      int peUse = 0;
      StringBuilder stringBuilder1 = new StringBuilder(cchReferencedDomainName);
      // Error 122, the Win32 insufficient-buffer code, is the expected result of the sizing call;
      // any other failure is raised through NetApi.ThrowIfError.
      if (!WindowsAccountApi.LookupAccountName(sysName, accountName, (byte[])null, ref cbSid, stringBuilder1, ref cchReferencedDomainName, ref peUse) && Marshal.GetLastWin32Error() != 122)
        NetApi.ThrowIfError(Marshal.GetLastWin32Error());
      // Buffers are sized from the counts returned by the first call before the second call fills
      // them.
      byte[] Sid = new byte[cbSid];
      stringBuilder1.EnsureCapacity(cchReferencedDomainName);
      if (!WindowsAccountApi.LookupAccountName(sysName, accountName, Sid, ref cbSid, stringBuilder1, ref cchReferencedDomainName, ref peUse))
        NetApi.ThrowIfError(Marshal.GetLastWin32Error());
      // The SID is read from offset 0 of the buffer the second call filled.
      return new SecurityIdentifier(Sid, 0);
    }

    /// <summary>
    /// Получить имя аккаунта для заданного идентификатора безопасности.
    /// </summary>
    /// <param name="sysName">Системное имя</param>
    /// <param name="Sid">Идентификатор безопасности</param>
    /// <returns>Имя аккаунта</returns>
    public static string FormatAccountName(string sysName, byte[] Sid)
    {
      string accountName;
      string domainName;
      // Lookup failure comes back as a returned Win32Exception, not a thrown one, so it can be
      // handled here.
      Win32Exception win32Error = LookupAccountNames(sysName, Sid, out domainName, out accountName);
      if (win32Error != null)
      {
        // On failure the SID's string form is traced and returned in place of an account name.
        string str = new SecurityIdentifier(Sid, 0).Value;
        Trace.TraceWarning("Could not resolve identity [{0}] because of [{1}]. Using SID value instead (sysname: {2})", (object)str, (object)win32Error.Message, (object)sysName);
        return str;
      }
      return string.Format("{0}\\{1}", (object)domainName, (object)accountName);
    }

    /// <summary>
    /// Получить имя аккаунта для заданного идентификатора безопасности.
    /// </summary>
    /// <param name="sysName">Системное имя</param>
    /// <param name="sidString">Идентификатор безопасности</param>
    /// <returns>Имя аккаунта</returns>
    public static string FormatAccountNameFromSidString(string sysName, string sidString)
    {
      // The SecurityIdentifier constructor rejects a malformed string; the binary buffer is sized
      // by BinaryLength so GetBinaryForm fits exactly.
      SecurityIdentifier security = new SecurityIdentifier(sidString);
      byte[] binaryForm = new byte[security.BinaryLength];
      security.GetBinaryForm(binaryForm, 0);
      return FormatAccountName(sysName, binaryForm);
    }

    /// <summary>
    /// Получить имя аккаунта для заданного идентификатора безопасности.
    /// </summary>
    /// <param name="sysName">Системное имя</param>
    /// <param name="Sid">Идентификатор безопасности</param>
    /// <param name="domainName">Имя домена</param>
    /// <param name="accountName">Имя аккаунта</param>
    /// <returns>Ошибка или <c>null</c></returns>
    public static Win32Exception LookupAccountNames(string sysName, byte[] Sid, out string domainName, out string accountName)
    {
      // Reports failure by returning a Win32Exception rather than throwing; both out names stay
      // null unless the second call succeeds.
      int lastWin32Error = 0;
      int cbName = 0;
      int cbReferencedDomainName = 0;
      int peUse;
      accountName = (string)null;
      domainName = (string)null;
      // Sizing call with null builders; its return value is ignored and only the last error is
      // checked.
      WindowsAccountApi.LookupAccountSid(sysName, Sid, (StringBuilder)null, ref cbName, (StringBuilder)null, ref cbReferencedDomainName, out peUse);
      lastWin32Error = Marshal.GetLastWin32Error();
      // Any last error other than 122 is wrapped and returned, so the second call runs only after
      // the sizes were reported.
      if (lastWin32Error != 122)
        return new Win32Exception(Marshal.GetLastWin32Error());
      // Builders take the domain and name lengths reported by the sizing call.
      StringBuilder stringBuilder1 = new StringBuilder(cbReferencedDomainName);
      StringBuilder stringBuilder2 = new StringBuilder(cbName);
      peUse = 0;
      if (!WindowsAccountApi.LookupAccountSid(sysName, Sid, stringBuilder2, ref cbName, stringBuilder1, ref cbReferencedDomainName, out peUse))
        return new Win32Exception(Marshal.GetLastWin32Error());
      domainName = stringBuilder1.ToString();
      accountName = stringBuilder2.ToString();
      return (Win32Exception)null;
    }

    /// <summary>
    /// SetLastError is set on these imports so Marshal.GetLastWin32Error above reads the error the
    /// call left.
    /// </summary>
    [DllImport("Advapi32", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern bool LookupAccountName(string lpSystemName, string lpAccountName, byte[] Sid, ref int cbSid, StringBuilder ReferencedDomainName, ref int cchReferencedDomainName, ref int peUse);

    [DllImport("Advapi32", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool LookupAccountSid(string lpSystemName, byte[] Sid, StringBuilder Name, ref int cbName, StringBuilder ReferencedDomainName, ref int cbReferencedDomainName, out int peUse);

    [DllImport("Advapi32", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern bool ConvertSidToStringSid(IntPtr sid, out string pStringSid);

    [DllImport("Advapi32")]
    public static extern int GetSecurityDescriptorLength(IntPtr sd);

    [DllImport("Advapi32", SetLastError = true)]
    public static extern bool AdjustTokenPrivileges(IntPtr TokenHandle, bool DisableAllPrivileges, Win32Unicode.TOKEN_PRIVILEGES NewState, int Zero, IntPtr Null1, IntPtr Null2);

    [DllImport("Advapi32", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern bool LookupPrivilegeValue(string lpSystemName, string lpName, ref Win32Unicode.LUID lpLuid);
  }
