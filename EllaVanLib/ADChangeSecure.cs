using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using System.Security.Principal;
using System.Text;

namespace EllaVanLib
{
    /// <summary>
    /// Turns the user field of an event (a SID, or an account name already resolved by the
    /// collector) into an account name, asking Windows first and then the domain's directory.
    /// Answers are kept per instance, so one resolver asks once per SID.
    /// </summary>
    public class ADChangeSecure
    {
        private readonly Dictionary<string, string> _names = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The account name (domain\user where known) of the SID; a value that is not a SID is
        /// already a name and comes back as it is; an empty value or an unresolvable SID gives
        /// an empty string.
        /// </summary>
        public string GetNameBySID(string sid, string ldapDomain)
        {
            if (string.IsNullOrEmpty(sid))
                return string.Empty;

            SecurityIdentifier identifier;
            try
            {
                identifier = new SecurityIdentifier(sid);
            }
            catch (ArgumentException)
            {
                return sid;
            }

            string name;
            if (_names.TryGetValue(sid, out name))
                return name;

            name = TranslateLocal(identifier);
            if (string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(ldapDomain))
                name = SearchDirectory(identifier, ldapDomain);
            if (name == null)
                name = string.Empty;

            _names[sid] = name;
            return name;
        }

        private static string TranslateLocal(SecurityIdentifier identifier)
        {
            try
            {
                return identifier.Translate(typeof(NTAccount)).Value;
            }
            catch (Exception ex)
            {
                Trace.TraceInformation("SID {0} not resolved locally: {1}", identifier.Value, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Finds the account with this objectSid in the domain and gives its sAMAccountName.
        /// </summary>
        private static string SearchDirectory(SecurityIdentifier identifier, string ldapDomain)
        {
            byte[] binary = new byte[identifier.BinaryLength];
            identifier.GetBinaryForm(binary, 0);
            StringBuilder filter = new StringBuilder("(objectSid=");
            foreach (byte b in binary)
                filter.Append('\\').Append(b.ToString("x2"));
            filter.Append(')');

            try
            {
                using (DirectoryEntry root = new DirectoryEntry("LDAP://" + ldapDomain))
                using (DirectorySearcher searcher = new DirectorySearcher(root, filter.ToString(), new string[] { "sAMAccountName" }))
                {
                    SearchResult result = searcher.FindOne();
                    if (result != null && result.Properties["sAMAccountName"].Count > 0)
                        return result.Properties["sAMAccountName"][0] as string;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("SID {0} not found in {1}: {2}", identifier.Value, ldapDomain, ex.Message);
            }
            return null;
        }
    }
}
