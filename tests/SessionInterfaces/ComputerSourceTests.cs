/*
 * Checks validation and display of computer sources, and that a discovery profile entry survives
 * XML serialization.
 */
using System.IO;
using System.Xml.Serialization;
using sessioninterfaces.ComputerCollectionTypes;
using Xunit;

namespace Security.Tests.SessionInterfaces
{
    public class ComputerSourceTests
    {
        [Theory]
        [InlineData("srv-01.corp_x", true, "")]
        [InlineData("PC#1", false, "Wrong character '#' ")]
        [InlineData("", false, "Empty string")]
        public void ComputerNamesAreCheckedForForbiddenCharacters(string name, bool valid, string message)
        {
            string error;
            // Letters, digits, dot, hyphen and underscore pass with an empty message; the message
            // for a bad character quotes it and ends with a space, and an empty name gives Empty
            // string.
            Assert.Equal(valid, new ComputerNameSource(name).Validate(out error));
            Assert.Equal(message, error);
        }

        [Fact]
        public void DirectorySourcesNeedANameAndARole()
        {
            string error;
            // A domain or site source needs a non-blank name and a ComputerType other than None;
            // ToStringEx lists the type flags by display name, then the site.
            Assert.True(new ADDomainSource("corp", ComputerType.MemberServers).Validate(out error));
            Assert.False(new ADSiteSource("Branch", ComputerType.None).Validate(out error));
            Assert.False(new ADDomainSource(" ", ComputerType.Workstations).Validate(out error));
            Assert.Equal("Member servers, Workstations in site Branch", new ADSiteSource("Branch", ComputerType.MemberServers | ComputerType.Workstations).ToStringEx());
        }

        [Fact]
        public void DomainComputersWithoutADirectoryFailCleanly()
        {
            // The reserved .invalid top-level domain does not resolve; the test accepts any
            // exception type.
            Assert.ThrowsAny<System.Exception>(() => new ADDomainSource("no-such-domain.invalid", ComputerType.Workstations).GetComputers());
        }

        [Fact]
        public void ProfileEntryKeepsPlatformAndSourceThroughXml()
        {
            DiscoverySharedObject entry = new DiscoverySharedObject(PlatformCollection.DefaulCollection[(int)PredefinedPlatform.WindowsComputer], new ComputerNameSource("srv1"));
            XmlSerializer serializer = new XmlSerializer(typeof(DiscoverySharedObject));
            StringWriter writer = new StringWriter();
            serializer.Serialize(writer, entry);

            // The platform's ID and name and the source come back from XML; source equality
            // ignores the case of the computer name.
            DiscoverySharedObject back = (DiscoverySharedObject)serializer.Deserialize(new StringReader(writer.ToString()));
            Assert.Equal(4, back.Platform.ID);
            Assert.Equal("WindowsComputer", back.Platform.Name);
            Assert.True(new ComputerNameSource("SRV1").Equals(back.Source));
            // Slot 1 of the default platform list holds no platform.
            Assert.Null(PlatformCollection.DefaulCollection[1]);
        }
    }
}
