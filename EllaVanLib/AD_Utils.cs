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
