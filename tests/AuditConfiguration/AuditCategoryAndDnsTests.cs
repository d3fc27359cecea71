/*
 * Checks the audit category tables and the DNS audit helper. The legacy policy list generated for
 * a member server and for a domain controller is compared by category name through
 * AuditPolicyList. The subcategory-to-category map is checked on the first subcategory. AuditOnDNS
 * is run on a host without a DNS service and is fed a dump line built by ADDNSObject and a
 * malformed line.
 */
using System;
using System.IO;
using EllaVanLib.Audit;
using SCMLib;
using SCMLib.AuditConfigurator;
using SCMLib.DNS;
using Xunit;

namespace Security.Tests.AuditConfiguration
{
    public class AuditCategoryAndDnsTests
    {
        [Fact]
        public void RecommendedLegacyPolicyAsksProcessTrackingAndLogonEventsButNoLogonEventsOnADomainController()
        {
            AuditPolicyList apl = new AuditPolicyList();
            AuditCategoryMap member = SecurityLogCollector.GenerateLegacyPolicyList(false);
            // Names are compared in list order, so the order of the generated map is part of what
            // is checked.
            Assert.Equal(new[] { "Process Tracking", "Logon Events" }, member.Map.ConvertAll(a => apl.GetCategoryNameByCategory(a.Category)).ToArray());
            Assert.All(member.Map, a => Assert.Equal(EllaVanLib.Audit.Policy.AuditEventOption.Success, a.State));

            AuditCategoryMap dc = SecurityLogCollector.GenerateLegacyPolicyList(true);
            // Assert.Single fails unless the domain controller list holds exactly one entry.
            Assert.Equal("Process Tracking", apl.GetCategoryNameByCategory(Assert.Single(dc.Map).Category));
        }

        [Fact]
        public void SubcategoriesMapToTheirCategory()
        {
            AuditPolicyList apl = new AuditPolicyList();
            // The first Nt60 subcategory belongs to the first category, which the last assertion
            // relies on.
            Guid sub = apl.GetSubcategoryByIndex(AuditPolVersion.Nt60, 0);
            Assert.False(apl.IsCategory(sub));
            Assert.True(apl.IsCategory(apl.GetCategoryBySubcategory(sub)));
            Assert.Equal(apl.GetCategoryByIndex(0), apl.GetCategoryBySubcategory(sub));
        }

        [Fact]
        public void DnsAuditOnAMachineWithoutTheDnsServiceIsNotTouched()
        {
            // This machine runs no DNS service: the check reports auditing as in place and configuring does nothing.
            AuditOnDNS dns = new AuditOnDNS("localhost");
            Assert.False(dns.IsMachineSuitable());
            Assert.True(dns.CheckAudit());
            dns.ConfigureAudit();
        }

        [Fact]
        public void CollectedDnsObjectsAreReadBackAndBadLinesRejected()
        {
            string file = Path.GetTempFileName();
            try
            {
                Guid guid = Guid.NewGuid();
                // The string conversion of ADDNSObject produces the dump line. The path holds a
                // semicolon and commas, so reading it back checks that they stay within the path.
                File.WriteAllText(file, (string)new ADDNSObject(guid, "LDAP://DC=a;b,DC=corp") + Environment.NewLine, Globals.EncodingDumpFile);
                ADDNSObject read = new AuditOnDNS("localhost").GetCollectedDNSObjects(file)[0];
                Assert.Equal(guid, read.ObjGuid);
                Assert.Equal("LDAP://DC=a;b,DC=corp", read.Path);

                File.WriteAllText(file, "only-one-field" + Environment.NewLine, Globals.EncodingDumpFile);
                // Assert.Throws requires exactly Exception, not a subclass of it.
                Assert.Throws<Exception>(() => new AuditOnDNS("localhost").GetCollectedDNSObjects(file));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
