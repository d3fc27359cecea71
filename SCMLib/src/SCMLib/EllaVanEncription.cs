using System;
using System.Security.Cryptography;
using System.Text;

namespace SCMLib
{
    /// <summary>
    /// Secrets kept in profiles (the SMTP password): base64 of the text protected with this
    /// machine's data-protection key.
    /// </summary>
    public static class EllaVanEncription
    {
        public static string Decrypt(string encrypted)
        {
            byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(encrypted), null, DataProtectionScope.LocalMachine);
            return Encoding.UTF8.GetString(data);
        }
    }
}
