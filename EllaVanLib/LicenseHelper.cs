using System;
using System.Windows.Forms;

namespace EllaVanLib
{
    /// <summary>
    /// Checks a product's licence (AD_Utils.IsFullVersion) for the edition it runs as; with a user
    /// interface it tells the user when the full edition finds no valid licence.
    /// </summary>
    public class LicenseHelper
    {
        private readonly string productCode;
        private readonly string productName;
        private readonly bool showUI;
        private readonly bool fullEdition;

        public LicenseHelper(string productCode, string productName, string[] features, bool showUI, bool fullEdition, int majorVersion, int minorVersion)
        {
            this.productCode = productCode;
            this.productName = productName;
            this.showUI = showUI;
            this.fullEdition = fullEdition;
        }

        /// <summary>
        /// True when a valid licence is installed.
        /// </summary>
        public bool IsLicensed { get; private set; }

        public bool CheckLicense()
        {
            IsLicensed = AD_Utils.IsFullVersion(productCode);
            if (!IsLicensed && fullEdition && showUI)
                MessageBox.Show(productName + ": no valid licence was found.", productName);
            return IsLicensed;
        }
    }
}
