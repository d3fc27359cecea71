/*
 * Holds a server's names and three SIDs for a Node, whose comparers read ServerName, ServerSid and
 * AccountDomainSid from it. Each SID is stored only as a string field, so XML serialization writes
 * the string properties. The SecurityIdentifier properties are marked XmlIgnore and convert to and
 * from those strings on every access.
 */
using System;
using System.Security.Principal;
using System.Xml.Serialization;

namespace SCMLib.ServerAnalysis
{
    [Serializable]
    public class ServerData
    {
        private string serverName;
        private string netBiosName;
        private string domainDnsName;
        // storing strings of SIDs
        private string serverSidString; // server SID
        private string accountDomainSidString; // server's AccountDomain SID
        private string primaryDomainSidString; // server's PrimaryDomain SID

        /// <summary>
        /// Replaces any existing ServerData on the node with a new one whose fields are all null.
        /// </summary>
        public static void InitServerData(Node node)
        {
            node.ServerData = new ServerData();
        }

        public string ServerName { get { return serverName; } set { serverName = value; } }

        public string NetBiosName { get { return netBiosName; } set { netBiosName = value; } }

        public string DomainDnsName { get { return domainDnsName; } set { domainDnsName = value; } }

        /// <summary>
        /// String form behind ServerSid and the value that is serialized. A value set here is only
        /// parsed when ServerSid is read.
        /// </summary>
        public string ServerSidString { get { return serverSidString; } set { serverSidString = value; } }

        public string AccountDomainSidString { get { return accountDomainSidString; } set { accountDomainSidString = value; } }

        public string PrimaryDomainSidString { get { return primaryDomainSidString; } set { primaryDomainSidString = value; } }

        [XmlIgnore]
        public SecurityIdentifier ServerSid 
        { 
            // Builds a new SecurityIdentifier on every read, so two reads give separate objects.
            // object.Equals in the comparers still matches them, because SecurityIdentifier
            // compares by value.
            get 
            {
                if (serverSidString != null)
                    return new SecurityIdentifier(serverSidString);
                return null;
            }
            set
            {
                // Setting null clears the string, so the getter then returns null instead of
                // parsing.
                if (value != null)
                    serverSidString = value.Value;
                else
                    serverSidString = null;
            }
        }

        [XmlIgnore]
        public SecurityIdentifier AccountDomainSid
        {
            get
            {
                if (accountDomainSidString != null)
                return new SecurityIdentifier(accountDomainSidString);
                return null;
            }
            set
            {
                if (value != null)
                    accountDomainSidString = value.Value;
                else
                    accountDomainSidString = null;
            }
        }

        [XmlIgnore]
        public SecurityIdentifier PrimaryDomainSid
        {
            get
            {
                if (primaryDomainSidString != null)
                    return new SecurityIdentifier(primaryDomainSidString);
                return null;
            }
            set
            {
                if (value != null)
                    primaryDomainSidString = value.Value;
                else
                    primaryDomainSidString = null;
            }
        }

    }

}
