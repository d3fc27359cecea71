/*
 * Looks up accounts and service principals in Active Directory in three ways:
 * System.DirectoryServices searches rooted at a domain entry, raw LDAP requests through
 * System.DirectoryServices.Protocols, and a secur32 name translation. Each search builds its
 * filter from caller text passed through EscapeFilterValue, so backslash, star, parentheses and
 * NUL in a name are matched literally. The LDAP searches read the server's default naming context
 * through GetDomain and use it as the subtree search base. GetMemberNamesInDomain finds one domain
 * controller and hands its name to GetMemberNames. Every method opens and disposes its own
 * connections and entries, and no state is kept between calls.
 */
using SCMLib;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.DirectoryServices.Protocols;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Text;
using System.Collections;

internal sealed class DirectoryQueryHelper
{
    /// <summary>
    /// Values passed to TranslateName as source and target formats; the numbering follows the
    /// Windows EXTENDED_NAME_FORMAT enumeration, which has gaps at 4, 5 and 11.
    /// </summary>
    private enum NameFormat
    {
        Unknown = 0,
        FullyQualifiedDN = 1,
        SamCompatible = 2,
        Display = 3,
        UniqueId = 6,
        Canonical = 7,
        UserPrincipal = 8,
        CanonicalEx = 9,
        ServicePrincipal = 10,
        DnsDomain = 12
    }

    /// <summary>
    /// Returns nonzero on success. On input translatedNameLength is the buffer size in characters;
    /// SetLastError lets a failure code be read with Marshal.GetLastWin32Error.
    /// </summary>
    [DllImport("secur32.dll", SetLastError = true)]
    private static extern int TranslateName(string sourceName, NameFormat sourceFormat, NameFormat desiredFormat, StringBuilder translatedName, ref int translatedNameLength);

    /// <summary>
    /// Finds one domain controller of the domain by its name and returns what GetMemberNames
    /// reports for it. If FindOne throws, controller stays null, nothing is disposed and the
    /// exception propagates.
    /// </summary>
    public List<string> GetMemberNamesInDomain(string name, Domain domain)
    {
        DirectoryContext context =
            new DirectoryContext(DirectoryContextType.Domain, domain.Name);

        DomainController controller = null;

        try
        {
            controller = System.DirectoryServices.ActiveDirectory.DomainController.FindOne(context);

            return GetMemberNames(name, controller.Name);
        }
        finally
        {
            if (controller != null)
            {
                controller.Dispose();
            }
        }
    }

    /// <summary>The text as a literal value in a search filter (RFC 4515): \ * ( ) and NUL are escaped.</summary>
    private static string EscapeFilterValue(string text)
    {
        StringBuilder escaped = new StringBuilder();
        foreach (char c in text)
        {
            // Each special character becomes a backslash followed by two lowercase hex digits. For
            // example, "a*b" becomes "a\2ab".
            if (c == '\\' || c == '*' || c == '(' || c == ')' || c == '\0')
                escaped.AppendFormat("\\{0:x2}", (int)c);
            else
                escaped.Append(c);
        }
        return escaped.ToString();
    }

    /// <summary>
    /// Matches entries whose cn, uid or sAMAccountName equals the text and returns SearchResult
    /// objects loaded with only distinguishedName and sAMAccountName.
    /// </summary>
    public ICollection SearchDirectory(string filterOfSelectedElements, DirectoryContextType serverType, string serverName)
    {
        DirectoryContext directoryContext = new DirectoryContext(serverType, serverName);

        Domain currentDomain = null;
        DirectoryEntry rootEntry = null;
        DirectorySearcher searcher = null;
        ArrayList results = null;

        try
        {
            currentDomain = Domain.GetDomain(directoryContext);
            rootEntry = currentDomain.GetDirectoryEntry();

            string filter = string.Format("(|(cn={0})(uid={0})(samAccountName={0}))", EscapeFilterValue(filterOfSelectedElements));

            searcher = new DirectorySearcher(rootEntry, filter, new string[] { "distinguishedName", "sAMAccountName" });

            // A nonzero page size makes the searcher use paged results, so sets larger than the
            // server's per-request limit are still returned in full.
            searcher.PageSize = 1000;

            results = new ArrayList();
            // The results are copied into the ArrayList so the returned collection outlives the
            // disposed SearchResultCollection.
            using (SearchResultCollection found = searcher.FindAll())
            {
                results.AddRange(found);
            }
        }
        finally
        {
            // Cleanup runs even when GetDomain or FindAll throws; in that case the exception
            // propagates and no results are returned.
            if (currentDomain != null)
            {
                currentDomain.Dispose();
            }
            if (rootEntry != null)
            {
                rootEntry.Dispose();
            }
            if (searcher != null)
            {
                searcher.Dispose();
            }
        }

        return results;
    }

    /// <summary>
    /// Uses the same filter as SearchDirectory, but over a Negotiate-authenticated LDAP connection,
    /// and returns SearchResultEntry objects.
    /// </summary>
    public ICollection SearchLdap(string filterOfSelectedElements, string serverName)
    {
        LdapConnection connection = new LdapConnection(serverName);
        connection.AuthType = AuthType.Negotiate;

        try
        {
            string filter = string.Format("(|(cn={0})(uid={0})(samAccountName={0}))", EscapeFilterValue(filterOfSelectedElements));

            string searchBase = GetDomain(serverName);
            string[] attrs = { "distinguishedName", "sAMAccountName" };
            SearchRequest request = new SearchRequest(searchBase, filter, System.DirectoryServices.Protocols.SearchScope.Subtree, attrs);

            SearchResponse response = (SearchResponse)connection.SendRequest(request);

            ArrayList results = new ArrayList();
            results.AddRange(response.Entries);

            return results;
        }
        finally
        {
            connection.Dispose();
        }
    }

    /// <summary>
    /// Returns the sAMAccountName of each account with an ldap service principal name that starts
    /// with name. The star is added after escaping, so it stays a wildcard: "dc1" gives
    /// "(servicePrincipalName=ldap/dc1*)".
    /// </summary>
    public List<string> GetMemberNames(string name, string serverName)
    {
        List<string> results = new List<string>();

        LdapConnection connection = null;
        try
        {
            connection = new LdapConnection(serverName);


            connection.AuthType = AuthType.Kerberos;

            string filter = string.Format("(servicePrincipalName=ldap/{0}*)", EscapeFilterValue(name));

            string[] attrs = new string[] { "sAMAccountName" };

            string searchBase = GetDomain(serverName);
            SearchRequest request = new SearchRequest(searchBase, filter, System.DirectoryServices.Protocols.SearchScope.Subtree, attrs);
            SearchResponse response = (SearchResponse)connection.SendRequest(request);
            foreach (SearchResultEntry entry in response.Entries)
            {
                Tracer.TraceFormatInfo("GetAllDomainControllers({0}) found {1}", serverName, entry.DistinguishedName);

                System.DirectoryServices.Protocols.DirectoryAttribute cnAttribute = entry.Attributes["sAMAccountName"];

                // Entries with no value for the attribute are skipped, and only the first value of
                // a multi-valued attribute is kept.
                if (cnAttribute.Count > 0)
                {
                    results.Add((string)cnAttribute.GetValues(typeof(string))[0]);

                    Tracer.TraceFormatInfo("Request put hostname \"{0}\" DC {1}", name, results[results.Count - 1]);
                }
            }

            return results;
        }
        finally
        {
            if (connection != null)
            {
                connection.Dispose();
            }
        }
    }

    /// <summary>
    /// Binds to the server's rootDSE and returns its defaultNamingContext, a distinguished name
    /// such as "DC=a,DC=b".
    /// </summary>
    private string GetDomain(string serverName)
    {
        string result;

        DirectoryEntry entry = new DirectoryEntry(string.Format("LDAP://{0}/rootDSE", serverName));

        try
        {
            string value = (string)entry.Properties["defaultNamingContext"].Value;

            result = value;
        }
        finally
        {
            entry.Dispose();
        }

        return result;
    }

    /// <summary>
    /// Translates a DNS domain name into its distinguished name using a 1024-character buffer, and
    /// throws Win32Exception with the last error code when TranslateName returns zero.
    /// </summary>
    private string ConvertNTName(string name)
    {
        StringBuilder sb = new StringBuilder(1024);
        int size = sb.Capacity;

        if (TranslateName(name, NameFormat.DnsDomain, NameFormat.FullyQualifiedDN, sb, ref size) == 0)
        {
            throw new Win32Exception(Marshal.GetLastWin32Error());
        }

        return sb.ToString();
    }
}
