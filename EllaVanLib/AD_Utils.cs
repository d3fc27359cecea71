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

        // "=" stays as it is: object paths in snapshots keep their key=value pairs readable (WMIDump.Node splits on it).
        private static readonly string[] EscapedChars = { "%", "\"", "'", "&", "#", "~", ";", "*", "\\" };

        /// <summary>
        /// Encodes quotes, ampersand, the dump delimiters and the slash as %XX.
        /// </summary>
        public static string EscapeString(string str)
        {
            return EscapeString(str, true);
        }

        /// <summary>
        /// Encodes a part (named by context: a DN component, a name) of an object path, slash included.
        /// </summary>
        public static string EscapeString(string str, string context)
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

        private const string FileNameDateFormat = "yyyy-MM-dd_HH-mm-ss-fffffff";
        private static readonly System.Text.RegularExpressions.Regex FileNameDate =
            new System.Text.RegularExpressions.Regex(@"\d{4}-\d{2}-\d{2}_\d{2}-\d{2}-\d{2}-\d{7}");

        /// <summary>
        /// Whether the text matches the pattern, where '*' stands for any run of characters and
        /// '?' for one character; case-insensitive.
        /// </summary>
        public static bool IsInWildcards(string text, string pattern)
        {
            if (text == null || pattern == null)
                return false;
            string regex = "^" + System.Text.RegularExpressions.Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
            return System.Text.RegularExpressions.Regex.IsMatch(text, regex,
                System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);
        }

        /// <summary>The name of this computer, as reports name the machine that made them.</summary>
        public static string GetServer()
        {
            return Environment.MachineName;
        }

        /// <summary>
        /// A file-name-safe text of the date and time to the tick, e.g. 2024-03-05_14-07-09-1234567;
        /// ParseDateTime reads it back.
        /// </summary>
        public static string ConstructFileName(DateTime dt)
        {
            return dt.ToString(FileNameDateFormat, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The date and time that ConstructFileName wrote into a file name or path, after the given
        /// suffix (an extension) is cut off; DateTime.MinValue when the name holds none.
        /// </summary>
        public static DateTime ParseDateTime(string fileName, string suffix)
        {
            if (string.IsNullOrEmpty(fileName))
                return DateTime.MinValue;
            string name = System.IO.Path.GetFileName(fileName);
            if (!string.IsNullOrEmpty(suffix) && name.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                name = name.Substring(0, name.Length - suffix.Length);
            System.Text.RegularExpressions.Match match = FileNameDate.Match(name);
            DateTime result;
            if (match.Success && DateTime.TryParseExact(match.Value, FileNameDateFormat, System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.None, out result))
                return result;
            return DateTime.MinValue;
        }

        /// <summary>
        /// The lines of a text file, trimmed, without empty lines.
        /// </summary>
        public static System.Collections.Generic.List<string> LoadTxtToList(string path)
        {
            System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
            foreach (string line in System.IO.File.ReadAllLines(path))
            {
                string item = line.Trim();
                if (item.Length > 0)
                    list.Add(item);
            }
            return list;
        }

        /// <summary>
        /// Names of the domain's computers in the given roles (flags: 1 domain controllers, 2 member
        /// servers, 4 workstations), read from Active Directory.
        /// </summary>
        public static System.Collections.Generic.List<string> GetDomainComputers(string domainName, Enum roles)
        {
            string ldapDomain = domainName;
            string ldapDC = null;
            GetDomainParameters(domainName, ref ldapDomain, ref ldapDC);
            if (string.IsNullOrEmpty(ldapDC))
                throw new InvalidOperationException("Domain " + domainName + " not found in Active Directory.");
            return SearchComputers("LDAP://" + ldapDomain + "/" + ldapDC, Convert.ToInt32(roles), null);
        }

        /// <summary>
        /// Names of the computers in the given roles whose addresses lie in a subnet of the Active
        /// Directory site.
        /// </summary>
        public static System.Collections.Generic.List<string> GetSiteComputers(string siteName, Enum roles)
        {
            System.DirectoryServices.ActiveDirectory.DirectoryContext context = new System.DirectoryServices.ActiveDirectory.DirectoryContext(
                System.DirectoryServices.ActiveDirectory.DirectoryContextType.Forest);
            using (System.DirectoryServices.ActiveDirectory.ActiveDirectorySite site = System.DirectoryServices.ActiveDirectory.ActiveDirectorySite.FindByName(context, siteName))
            {
                System.Collections.Generic.List<string> subnets = new System.Collections.Generic.List<string>();
                foreach (System.DirectoryServices.ActiveDirectory.ActiveDirectorySubnet subnet in site.Subnets)
                    subnets.Add(subnet.Name);
                System.Collections.Generic.List<string> result = new System.Collections.Generic.List<string>();
                foreach (System.DirectoryServices.ActiveDirectory.Domain domain in site.Domains)
                {
                    using (System.DirectoryServices.DirectoryEntry root = domain.GetDirectoryEntry())
                        result.AddRange(SearchComputers(root.Path, Convert.ToInt32(roles), subnets));
                }
                return result;
            }
        }

        private static System.Collections.Generic.List<string> SearchComputers(string ldapPath, int roles, System.Collections.Generic.List<string> subnets)
        {
            System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string>();
            using (System.DirectoryServices.DirectoryEntry root = new System.DirectoryServices.DirectoryEntry(ldapPath))
            using (System.DirectoryServices.DirectorySearcher searcher = new System.DirectoryServices.DirectorySearcher(root, "(objectCategory=computer)",
                new string[] { "name", "dNSHostName", "operatingSystem", "userAccountControl" }))
            {
                searcher.PageSize = 1000;
                using (System.DirectoryServices.SearchResultCollection found = searcher.FindAll())
                foreach (System.DirectoryServices.SearchResult sr in found)
                {
                    string name = sr.Properties["name"].Count > 0 ? (string)sr.Properties["name"][0] : null;
                    string os = sr.Properties["operatingSystem"].Count > 0 ? (string)sr.Properties["operatingSystem"][0] : string.Empty;
                    int uac = sr.Properties["userAccountControl"].Count > 0 ? (int)sr.Properties["userAccountControl"][0] : 0;
                    // 0x2000: a domain controller's account; other servers run a server system.
                    int role = (uac & 0x2000) != 0 ? 1 : os.IndexOf("Server", StringComparison.OrdinalIgnoreCase) >= 0 ? 2 : 4;
                    if (name == null || (roles & role) == 0)
                        continue;
                    if (subnets != null)
                    {
                        string host = sr.Properties["dNSHostName"].Count > 0 ? (string)sr.Properties["dNSHostName"][0] : name;
                        if (!InSubnets(host, subnets))
                            continue;
                    }
                    names.Add(name);
                }
            }
            return names;
        }

        private static bool InSubnets(string host, System.Collections.Generic.List<string> subnets)
        {
            System.Net.IPAddress[] addresses;
            try
            {
                addresses = System.Net.Dns.GetHostAddresses(host);
            }
            catch (System.Net.Sockets.SocketException)
            {
                return false;
            }
            foreach (System.Net.IPAddress address in addresses)
            {
                if (address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
                    continue;
                uint ip = ToUInt(address);
                foreach (string subnet in subnets)
                {
                    // Subnets are written as address/prefix length, e.g. 10.1.0.0/16.
                    string[] parts = subnet.Split('/');
                    int bits;
                    System.Net.IPAddress net;
                    if (parts.Length != 2 || !int.TryParse(parts[1], out bits) || !System.Net.IPAddress.TryParse(parts[0], out net)
                        || net.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
                        continue;
                    uint mask = bits <= 0 ? 0u : bits >= 32 ? uint.MaxValue : uint.MaxValue << (32 - bits);
                    if ((ip & mask) == (ToUInt(net) & mask))
                        return true;
                }
            }
            return false;
        }

        private static uint ToUInt(System.Net.IPAddress address)
        {
            byte[] b = address.GetAddressBytes();
            return ((uint)b[0] << 24) | ((uint)b[1] << 16) | ((uint)b[2] << 8) | b[3];
        }
    }
}
