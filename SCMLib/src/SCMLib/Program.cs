/*
 * Loads the WMI change-detection settings at startup: first the full-version flag, then omit
 * lists, property names and three parsers read from text files, each stored in a static field of
 * WMINotifier. Program also holds the product identity and a LicenseHelper built from it when the
 * type is initialized.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using EllaVanLib;
using SCMLib.DataCollecting;

namespace SCMLib
{
    public class Program
    {
        public static int ProductId = 0;
        public static int DBVersion = 0;
        public static string ProductCode = "<product-code>"; //SCM
        public static string ProductName = "SCM";
        static bool s_bFullVersion = false;
        static string[] s_staEvaluationAppIDs = new string[] { "<evaluation-app-id>" };
        /// <summary>
        /// Built during type initialization with the flag's value at that moment; s_bFullVersion's
        /// initializer runs earlier in text order, so the helper gets false, and later assignments
        /// through m_bFullVersion never reach it.
        /// </summary>
        public static LicenseHelper m_lh = new LicenseHelper(ProductCode, ProductName, s_staEvaluationAppIDs, false,
                                                            m_bFullVersion);

        /// <summary>
        /// Setting it also copies the value to Globals.m_bFullVersion so both flags agree;
        /// assigning s_bFullVersion directly would skip that copy.
        /// </summary>
        public static bool m_bFullVersion
        {
            get { return s_bFullVersion; }
            set
            {
                s_bFullVersion = value;
                Globals.m_bFullVersion = value;
            }
        }

        /// <summary>
        /// Steps run in order and stop at the first failure: fields filled before it keep their new
        /// values, later ones keep whatever they held, and the error is only traced, never thrown
        /// to the caller.
        /// </summary>
        public static void LoadTextFiles()
        {
            // Set before any file is read, so the flag is updated even when a file below fails to
            // load.
            m_bFullVersion = AD_Utils.IsFullVersion(ProductCode);

            StreamReader sr1 = null;
            StreamReader sr3 = null;
            StreamReader sr4 = null;
            try
            {
                WMINotifier.m_OmitWMIPaths = WMISnapShot.LoadProperties("OmitParameters.txt");
                Trace.TraceInformation("Omit parameters loaded");
                WMINotifier.m_OmitWMIObjects = WMISnapShot.LoadProperties("OmitObjects.txt");
                Trace.TraceInformation("Omit objects loaded");
                WMINotifier.m_WMIPropNames = WMISnapShot.LoadPropnames("WMIPropNames.ini");
                Trace.TraceInformation("Property names loaded");

                // The three parser files are located through GetFilePathByExecModule, unlike the
                // three files above, whose names go straight to the loader methods.
                string snapshotpath = WMIChangeBuilder.GetFilePathByExecModule("WMIOmitParameters.ini");

                sr1 = new StreamReader(snapshotpath);
                WMINotifier.m_Parser = new WMIParser(sr1);
                // Each reader is closed and nulled as soon as its parser is built, so the catch
                // below closes only the reader that was open when the failure happened.
                sr1.Close();
                sr1 = null;
                Trace.TraceInformation("WMI objects parser taken");

                string errors = WMIChangeBuilder.GetFilePathByExecModule("ErrorsReasons.ini");
                sr3 = new StreamReader(errors);
                WMINotifier.m_ErrorParser = new WMIErrorParser(sr3);
                sr3.Close();
                sr3 = null;
                Trace.TraceInformation("WMI Catch Errors loaded");

                string virt_classes = WMIChangeBuilder.GetFilePathByExecModule("ClassVirtualization.ini");
                sr4 = new StreamReader(virt_classes);
                WMINotifier.m_ClassVirtualizer = new WMIClassVirtualizer(sr4);
                sr4.Close();
                sr4 = null;
                Trace.TraceInformation("List of virtualized classes loaded");
            }
            catch (System.Exception ex)
            {
                Trace.TraceError("Failed to load configuration files: " + ex);
                if (sr1 != null)
                {
                    sr1.Close();
                    sr1 = null;
                }
                if (sr3 != null)
                {
                    sr3.Close();
                    sr3 = null;
                }
                if (sr4 != null)
                {
                    sr4.Close();
                    sr4 = null;
                }
            }
        }
    }
}
