using EllaVanLib;
using sessioninterfaces.License;
using Xunit;

namespace Security.Tests.SessionInterfaces
{
    public class ADCRLicenseTests
    {
        // Without a valid licence on this machine no report family is enabled.
        [Fact]
        public void NoReportFamilyWithoutALicence()
        {
            LicenseHelper helper = new LicenseHelper("NWADCR", "Change Reporter", new string[0], false, true, 1, 0);
            helper.CheckLicense();
            ADCR_License license = new ADCR_License(helper);

            Assert.False(license.IsADCREnabled());
        }
    }
}
