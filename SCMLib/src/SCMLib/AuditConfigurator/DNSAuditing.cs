/*
 * Builds one audit rule and checks for it on, or adds it to, the directory objects the caller
 * names, and lists an object's children so the caller can walk a DNS tree. The constructor makes
 * both LDAP path prefixes complete by appending the domain's NetBIOS name, which
 * DomainDirectoryAccess supplies. All directory reads and writes go through that one
 * DomainDirectoryAccess instance.
 */
namespace SCMLib.AuditConfigurator
{
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using System.Security.AccessControl;
using System.Security.Principal;

/// <summary>
/// This class checks and sets the audit rule on DNS objects of the domain
/// so that changes to them are audited.
/// </summary>
public class DNSAuditing
{
	DomainDirectoryAccess auditChecker;
	/// <summary>
	/// Readonly, so only the constructor can append the domain name; each prefix is finished once,
	/// when the object is built.
	/// </summary>
	public readonly string LDAPPATH = @"LDAP://";
	public readonly string LDAPPATH2 = @"LDAP://DC=DomainDnsZones,";

	ActiveDirectoryAuditRule DNS_AUDIT_RULE;

	public DNSAuditing( )
	{
		auditChecker = new DomainDirectoryAccess();
		LDAPPATH += auditChecker.GetNetBiosDomainName();
		LDAPPATH2 += auditChecker.GetNetBiosDomainName();

		// The rule audits successful writes, deletes and permission or owner changes by the world
		// SID (Everyone); the empty object-type GUIDs make it cover every object and property
		// type, and inheritance All carries it to the object and all its descendants.
		DNS_AUDIT_RULE = new ActiveDirectoryAuditRule(
			new SecurityIdentifier(WellKnownSidType.WorldSid, null)
			, ActiveDirectoryRights.CreateChild | ActiveDirectoryRights.DeleteChild | ActiveDirectoryRights.WriteProperty
			| ActiveDirectoryRights.Delete | ActiveDirectoryRights.ExtendedRight | ActiveDirectoryRights.DeleteTree
			| ActiveDirectoryRights.Self | ActiveDirectoryRights.WriteDacl | ActiveDirectoryRights.WriteOwner
			, AuditFlags.Success, Guid.Empty, ActiveDirectorySecurityInheritance.All,Guid.Empty);
	}

	public bool CheckAuditConfiguration( string path )
	{
        // Compares against the exact rule built in the constructor; the result is only logged and
        // returned, and nothing is changed here.
        bool retVal = auditChecker.HasAuditRule(path, DNS_AUDIT_RULE);
		if ( retVal )
		{
			Trace.TraceInformation(string.Format("DNSAUDITING: object {0} Is already configured to write DNS security events", path));
		}
		else
		{
			Trace.TraceInformation(string.Format("DNSAUDITING: object {0} Is NOT configured to write DNS security events", path));
		}
		return retVal;
	}

    /// <summary>
    /// Sets the audit configuration for the object
    /// </summary>
	public void SetAuditConfiguration( string path )
	{
        this.auditChecker.AddAuditRule(path, DNS_AUDIT_RULE);
		Trace.TraceInformation(string.Format("DNS Auditing: Audit configuration for object {0} was set.", path));
	}

    /// <summary>
    /// Gets child objects of the parent
    /// </summary>
	public List<ADDNSObject> GetChildObjects( string parentPath )
	{
		// On any failure the error is traced and the list gathered so far is returned: empty if
		// the child lookup itself failed, partial if it failed in the loop.
		List<ADDNSObject> retVal = new List<ADDNSObject>();
		try
		{
		List<DirectoryEntry> deCol = auditChecker.GetChildEntries(parentPath);
		foreach( DirectoryEntry de in deCol )
		{
			// Each entry is disposed as soon as its Guid and Path are copied, so the returned
			// objects hold no directory handles.
			using ( de )
			{
				retVal.Add( new ADDNSObject(de.Guid, de.Path ));
			}
		}
		}
		catch ( Exception exc )
		{
			Trace.TraceError( string.Format( "DNS Auditing: unable to get DNS objects to set auditing with: {0}: {1}", parentPath, exc ) );
		}
		return retVal;
	}
}
}
