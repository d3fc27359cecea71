using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace EllaVanLib
{
    /// <summary>
    /// Shared helpers of the maker's products: licence lookup, string escaping for dump fields.
    /// </summary>
    public static class AD_Utils
    {
        /// <summary>
        /// The maker's licence-signing public key. Its private half is not part of this tree, so no
        /// licence key made here can pass the check.
        /// </summary>
        private const string LicensePublicKey = "tzfND8LB3whr4FFUXTREwMmQv5C9/kdTpe96KiAdHCM8kWYuZJr9wYOiAnqsNBSwY54j6Om4t9ZVJGAWjO1RD0/mtRkkI4S4gVHQQt4u8CgU6OzgqWPSJMutwFYRHEiBzSktw4POD8072rgKb+3RrL8T8tEailc7FKAaQXKKtzM=";

        /// <summary>
        /// True when the product's licence key, kept under HKLM\SOFTWARE\EllaVan\product as
        /// "LicenseKey" (base64 of the product name signed by the maker), carries a valid signature.
        /// </summary>
        public static bool IsFullVersion(string productCode)
        {
            string key = null;
            try
            {
                using (RegistryKey reg = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\EllaVan\" + productCode))
                {
                    if (reg != null)
                        key = reg.GetValue("LicenseKey") as string;
                }
            }
            catch (Exception)
            {
                return false;
            }
            if (string.IsNullOrEmpty(key))
                return false;
            try
            {
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                {
                    rsa.ImportParameters(new RSAParameters { Modulus = Convert.FromBase64String(LicensePublicKey), Exponent = new byte[] { 1, 0, 1 } });
                    return rsa.VerifyData(Encoding.UTF8.GetBytes(productCode), CryptoConfig.MapNameToOID("SHA256"), Convert.FromBase64String(key));
                }
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// Looks the domain up in Active Directory and gives its DNS name (ldapDomain) and its
        /// distinguished name (ldapDC, e.g. DC=corp,DC=com). Without a reachable domain both stay as
        /// they were and the failure is traced.
        /// </summary>
        public static void GetDomainParameters(string domainName, ref string ldapDomain, ref string ldapDC)
        {
            try
            {
                System.DirectoryServices.ActiveDirectory.DirectoryContext context = new System.DirectoryServices.ActiveDirectory.DirectoryContext(
                    System.DirectoryServices.ActiveDirectory.DirectoryContextType.Domain, domainName);
                using (System.DirectoryServices.ActiveDirectory.Domain domain = System.DirectoryServices.ActiveDirectory.Domain.GetDomain(context))
                using (System.DirectoryServices.DirectoryEntry entry = domain.GetDirectoryEntry())
                {
                    string dn = entry.Properties["distinguishedName"].Value as string;
                    ldapDomain = domain.Name;
                    if (!string.IsNullOrEmpty(dn))
                        ldapDC = dn;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceWarning("Domain {0} not found in Active Directory: {1}", domainName, ex.Message);
            }
        }

        private static readonly string[] EscapedChars = { "%", "\"", "'", "&", "#", "~", ";", "=", "*", "\\" };

        /// <summary>
        /// Encodes quotes, ampersand, the dump delimiters and the slash as %XX.
        /// </summary>
        public static string EscapeString(string str)
        {
            return EscapeString(str, true);
        }

        public static string EscapeString(string str, bool escapeSlash)
        {
            if (str == null)
                return null;
            StringBuilder sb = new StringBuilder(str.Length);
            foreach (char c in str)
            {
                if (Array.IndexOf(EscapedChars, c.ToString()) >= 0 && (escapeSlash || c != '\\'))
                    sb.Append('%').Append(((int)c).ToString("X2"));
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Decodes what EscapeString encoded.
        /// </summary>
        public static string UnescapeString(string str)
        {
            if (str == null)
                return null;
            StringBuilder sb = new StringBuilder(str.Length);
            for (int i = 0; i < str.Length; i++)
            {
                int code;
                if (str[i] == '%' && i + 2 < str.Length && int.TryParse(str.Substring(i + 1, 2), System.Globalization.NumberStyles.HexNumber, null, out code))
                {
                    sb.Append((char)code);
                    i += 2;
                }
                else
                    sb.Append(str[i]);
            }
            return sb.ToString();
        }
    }
}
