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

        public LicenseHelper(string productCode, string productName, string[] features, bool showUI, bool fullEdition)
            : this(productCode, productName, features, showUI, fullEdition, 0, 0)
        {
        }

        /// <summary>
        /// True when a valid licence is installed.
        /// </summary>
        public bool IsLicensed { get; private set; }

        /// <summary>
        /// Message when more items are monitored than the licence counts ({0}: the licensed count).
        /// </summary>
        public string STR_ERR_CANT_ALL_USER_ABOVE_LICENSE_COUNT
        {
            get { return "More servers are monitored than the licence allows ({0}); the servers above that count are not reported."; }
        }

        /// <summary>
        /// True while the product runs without a valid licence, as an evaluation.
        /// </summary>
        public bool IsEval()
        {
            return !IsLicensed;
        }

        /// <summary>
        /// When the support of the installed licence ends, the lines joined by the separator;
        /// empty when no licence is installed.
        /// </summary>
        public string GenSupportExpireInfo(string separator)
        {
            if (!IsLicensed)
                return string.Empty;
            return productName + ": support is included with the installed licence." + separator;
        }

        /// <summary>
        /// Days left of the licence; none without a valid licence.
        /// </summary>
        public int GetDaysLicenseLeft()
        {
            return IsLicensed ? int.MaxValue : 0;
        }

        /// <summary>Days left of the evaluation or licence; none without a valid licence.</summary>
        public int GetDaysLeft()
        {
            return GetDaysLicenseLeft();
        }

        /// <summary>
        /// The text telling that the licence was issued for an older build than the one running.
        /// </summary>
        public static string GetOldLicenseGenerationText(bool forMail, string productName)
        {
            string text = string.Format("The licence of {0} was issued for an older version and does not cover this build.", productName);
            return forMail ? "<P>" + System.Web.HttpUtility.HtmlEncode(text) + "</P>" : text;
        }

        /// <summary>
        /// The product code the installed licence is for; empty without a valid licence.
        /// </summary>
        public string GetActiveProduct()
        {
            return IsLicensed ? productCode : string.Empty;
        }

        /// <summary>
        /// The postfix an enterprise licence adds to the product code; the licence keys checked
        /// here carry none.
        /// </summary>
        public string EnterprisePostfix()
        {
            return string.Empty;
        }

        public bool CheckLicense()
        {
            IsLicensed = AD_Utils.IsFullVersion(productCode);
            if (!IsLicensed && fullEdition && showUI)
                MessageBox.Show(productName + ": no valid licence was found.", productName);
            return IsLicensed;
        }
    }
}
