using System;

namespace RepositoryLib
{
    /// <summary>
    /// Defaults the importer stores with its rows: the domain of the importing account and the
    /// separator between domain and user in an account name.
    /// </summary>
    public static class DefValues
    {
        public const string DomainUserNameSeparator = "\\";

        public static string DomainName
        {
            get { return Environment.UserDomainName; }
        }
    }
}
