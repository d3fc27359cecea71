/*
 * Checks static helpers of Shared_Methods: the names, file names and product codes derived from a
 * session provider, the encoding of managed-object names, the notice shown for each licence type,
 * copying database settings to a new registry path, and the parsing of error strings marked with a
 * severity.
 */
using System;
using Microsoft.Win32;
using sessioninterfaces;
using sessioninterfaces.ErrorProcessing;
using Xunit;

namespace Security.Tests.SessionInterfaces
{
    public class SharedMethodsTests
    {
        [Fact]
        public void ProviderNamesAndPathsUseTheStoredProviderNames()
        {
            // Directory and SCM are other names of espADCR and espSCM.
            Assert.Equal("ADCR", Shared_Methods.GetProviderAbv(eSessionProvider.Directory));
            // A session file name is the provider's abbreviation, then the given name, then
            // ".xml": SCUDProvider gives "SCM.x.xml".
            Assert.Equal("SCM.x.xml", Shared_Methods.Sessions.ConstructSessionFileName(eSessionProvider.SCUDProvider, "x"));
            // The subscription file path ends in the provider's stored name, espSCM, not in the
            // alias used in the call.
            Assert.EndsWith("espSCM.subscription.xml", Shared_Methods.GetProviderSubscriptionFilePath("Profile 1", eSessionProvider.SCM));
            Assert.Equal("GPO", Shared_Methods.GetProviderProductCode(eSessionProvider.espGPCR, true));
            Assert.Equal("AD", Shared_Methods.GetProviderProductCode(eSessionProvider.psActiveDirectory));
        }

        [Fact]
        public void ManagedObjectNamesEncodeAndDecodeBack()
        {
            string name = "Servers 50% & more";
            string encoded = Shared_Methods.ConvertNormalToEncodedManObjName(name);
            // Spaces and percent signs are both replaced, so the encoded name holds neither, and
            // decoding gives back the exact original.
            Assert.DoesNotContain(" ", encoded);
            Assert.DoesNotContain("%", encoded);
            Assert.Equal(name, Shared_Methods.ConvertEncodedManObjNameToNormal(encoded));
        }

        [Fact]
        public void LicenceNoticeDependsOnTheLicenceType()
        {
            Assert.StartsWith("This product is not licensed.", Shared_Methods.GetUnlicensedString(LicenseType.UnLicensed, eSessionProvider.espSCM));
            // The trial notice names the product by its short form, FS for espFSCR.
            Assert.Contains("trial license of FS", Shared_Methods.GetUnlicensedString(LicenseType.Free, eSessionProvider.espFSCR));
            Assert.Equal("The license of this product has been disabled.", Shared_Methods.GetUnlicensedString(LicenseType.Canceled, eSessionProvider.espSCM));
            // The old-generation notice is given without the link captions.
            Assert.DoesNotContain("comparison chart", Shared_Methods.GetUnlicensedString(LicenseType.OldGeneration, eSessionProvider.espFSCR));
        }

        [Fact]
        public void DatabaseSettingsAreCopiedToTheNewPath()
        {
            string product = "SITEST-" + Guid.NewGuid().ToString("N");
            try
            {
                // Settings go under a product key named for this run, which is removed in finally.
                EllaVanLib.DB_Utils.SetRegistryDBSetting(product, "old", "Server", "localhost");
                EllaVanLib.DB_Utils.SetRegistryDBSetting(product, "old", "Port", 1433);
                Shared_Methods.MoveSQLSettings(product, "old", "new");
                Assert.Equal("localhost", EllaVanLib.DB_Utils.GetRegistryDBSetting(product, "new", "Server"));
                // The port comes back as the number 1433, so the copy keeps the value's type as
                // well as its data.
                Assert.Equal(1433, EllaVanLib.DB_Utils.GetRegistryDBSetting(product, "new", "Port"));
                // A settings path that was never written has no keys and gives an empty list
                // rather than an error.
                Assert.Empty(EllaVanLib.DB_Utils.GetDatabaseSettingsKeys(product, "absent"));
            }
            finally
            {
                // Passing false lets the delete succeed when the key is missing, so cleanup does
                // not throw.
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\EllaVan\" + product, false);
            }
        }

        [Fact]
        public void MarkedUpErrorsParseToTheirSeverity()
        {
            ADErrorStringParser parser = new ADErrorStringParser();
            EllaVanError error;
            // The "$(Logging.Warnings)|" prefix marks a warning, and the text after the bar
            // becomes the error text.
            Assert.True(parser.ParseStringToError("$(Logging.Warnings)|Disk almost full", "srv1", out error));
            Assert.Equal(ErrorTypes.Warning, error.Type);
            Assert.Equal("Disk almost full", error.Text);
            // A string without the marker is not parsed, and the out value is null.
            Assert.False(parser.ParseStringToError("Disk almost full", "srv1", out error));
            Assert.Null(error);
        }
    }
}
