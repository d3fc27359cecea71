/*
 * Decides whether each of four report families is allowed by comparing the helper's active product
 * code with a fixed list of codes per family. Each check first tries the codes with
 * EnterprisePostfix() appended, then the bare codes, and returns true on the first exact match.
 * The lists overlap, so one product can enable several families. For example, NWSIEM is in all
 * four lists, and NWSE is in every list except the activity one.
 */
using System;
using EllaVanLib;
using System.Windows.Forms;

namespace sessioninterfaces.License
{
    /// <summary>
    /// The class keeps no state but the helper, and every check asks the helper again, so results
    /// follow whatever it reports at call time.
    /// </summary>
    public class ADCR_License
    {
        /// <summary>
        /// Supplied by the caller and used by every check; a null helper makes each check throw
        /// NullReferenceException.
        /// </summary>
        private LicenseHelper m_lh;

        public ADCR_License(LicenseHelper _m_lh)
        {
            m_lh = _m_lh;
        }

        /// <summary>
        /// GetActiveProduct() is called once per comparison, so a product that matches nothing
        /// costs sixteen calls. String.Compare here is case-sensitive and culture-sensitive, and a
        /// null active product never compares equal, so it yields false.
        /// </summary>
        public bool IsADCREnabled()
        {
            //Logic for Change report
            if (String.Compare(m_lh.GetActiveProduct(), @"NWADCR" + m_lh.EnterprisePostfix()) == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWTG" + m_lh.EnterprisePostfix()) == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWTL" + m_lh.EnterprisePostfix()) == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWTC" + m_lh.EnterprisePostfix()) == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWTP" + m_lh.EnterprisePostfix()) == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWTOU" + m_lh.EnterprisePostfix()) == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWSE" + m_lh.EnterprisePostfix()) == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWSIEM" + m_lh.EnterprisePostfix()) == 0)
            {
                return true;
            }

            // These bare codes let the check pass whether or not the active product carries the
            // postfix; for example, both NWTG and NWTG with the postfix enable the change report.
            if (String.Compare(m_lh.GetActiveProduct(), @"NWADCR") == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWTG") == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWTL") == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWTC") == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWTP") == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWTOU") == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWSE") == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWSIEM") == 0)
            {
                return true;
            }

            // Any other code, including an empty one, gets no change report.
            return false;
        }

        /// <summary>
        /// Shares NWSE, NWTOU, NWTC and NWSIEM with the change report list and adds NWTGPOL,
        /// NWTGPO, NWGPOTP and NWECRASR.
        /// </summary>
        public bool IsGPCREnabled()
        {
            //Logic for GPO Change report
            if (String.Compare(m_lh.GetActiveProduct(), @"NWTGPOL" + m_lh.EnterprisePostfix()) == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWTGPO" + m_lh.EnterprisePostfix()) == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWGPOTP" + m_lh.EnterprisePostfix()) == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWECRASR" + m_lh.EnterprisePostfix()) == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWSE" + m_lh.EnterprisePostfix()) == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWTOU" + m_lh.EnterprisePostfix()) == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWTC" + m_lh.EnterprisePostfix()) == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWSIEM" + m_lh.EnterprisePostfix()) == 0)
            {
                return true;
            }

            // Same eight codes as above without the postfix, so an exact-case bare code also
            // passes.
            if (String.Compare(m_lh.GetActiveProduct(), @"NWTGPOL") == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWTGPO") == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWGPOTP") == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWECRASR") == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWSE") == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWTOU") == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWTC") == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWSIEM") == 0)
            {
                return true;
            }
            

            return false;
        }

        /// <summary>
        /// Because each comparison is whole-string, NWESER does not match NWESERRL, which is why
        /// both are listed.
        /// </summary>
        public bool IsECREnabled()
        {
            //Logic for State-In-Time reports
            if (String.Compare(m_lh.GetActiveProduct(), @"NWESERRL" + m_lh.EnterprisePostfix()) == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWESER" + m_lh.EnterprisePostfix()) == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWECRASR" + m_lh.EnterprisePostfix()) == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWGPOTP" + m_lh.EnterprisePostfix()) == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWTG" + m_lh.EnterprisePostfix()) == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWTL" + m_lh.EnterprisePostfix()) == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWSE" + m_lh.EnterprisePostfix()) == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWSIEM" + m_lh.EnterprisePostfix()) == 0)
            {
                return true;
            }

            // The bare form of the same eight codes, checked only after every postfixed form has
            // failed.
            if (String.Compare(m_lh.GetActiveProduct(), @"NWESERRL") == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWESER") == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWECRASR") == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWGPOTP") == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWTG") == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWTL") == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWSE") == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWSIEM") == 0)
            {
                return true;
            }                

            return false;
        }

        /// <summary>
        /// This is the only list with NWRW, and it leaves out NWSE, NWTOU and NWTL.
        /// </summary>
        public bool IsRWEnabled()
        {
            //Logic for Activity report
            if (String.Compare(m_lh.GetActiveProduct(), @"NWRW" + m_lh.EnterprisePostfix()) == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWESER" + m_lh.EnterprisePostfix()) == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWSIEM" + m_lh.EnterprisePostfix()) == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWTG" + m_lh.EnterprisePostfix()) == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWTP" + m_lh.EnterprisePostfix()) == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWTC" + m_lh.EnterprisePostfix()) == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWTGPO" + m_lh.EnterprisePostfix()) == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWECRASR" + m_lh.EnterprisePostfix()) == 0)
            {
                return true;
            }

            // NWTP and NWTC swap places compared with the postfixed block, which does not change
            // the result because any single match returns true.
            if (String.Compare(m_lh.GetActiveProduct(), @"NWRW") == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWESER") == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWSIEM") == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWTG") == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWTC") == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWTP") == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWTGPO") == 0 ||
                String.Compare(m_lh.GetActiveProduct(), @"NWECRASR") == 0)
            {
                return true;
            }

            // Products in neither activity list get no activity report.
            return false;
        }


    }


}
