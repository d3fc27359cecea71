/*
 * Runs gpresult against a server through cmd.exe, with the report redirected into a dump file, and
 * returns true only when the command exits with code zero. Collect checks its inputs and builds
 * the command line. ExecuteCommandSync runs it and leaves the exit code in a field that Collect
 * reads right after the call.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace SCMLib{
    public class RSOPCollector{
        string  mCmdLine = "gpresult /S {0} > \"{1}\"";
        string m_LastError = String.Empty;
        int m_LastExitCode = 0;
        /// <summary>
        /// Server names may contain only letters, digits, dots, underscores and hyphens; the empty
        /// string also matches.
        /// </summary>
        static readonly Regex mSafeServer = new Regex(@"^[A-Za-z0-9._\-]*$");
        /// <summary>
        /// cmd.exe treats these characters specially, so a dump path containing any of them is
        /// rejected before formatting.
        /// </summary>
        static readonly char[] mShellChars = new char[] { '&', '|', '<', '>', '^', '"', '%' };

        public RSOPCollector()
        { }

        public string LastError{
            get{
                return m_LastError;
            }

        }

        public bool Collect(string server , string m_pathDump)
        {
            bool result = false;
            m_LastError = String.Empty;
             
            try
            {
                // A null argument skips its check and String.Format renders it as empty text.
                if ((server != null && !mSafeServer.IsMatch(server)) ||
                    (m_pathDump != null && m_pathDump.IndexOfAny(mShellChars) >= 0))
                {
                    m_LastError = "Invalid server name or dump path";
                    return false;
                }
                string sText = ExecuteCommandSync(String.Format(mCmdLine,server, m_pathDump)) ;
                // The report goes to the file through cmd's redirection, so LastError receives
                // only what cmd.exe itself wrote to standard output, even when the call succeeds.
                m_LastError = sText;
                result = m_LastExitCode == 0;
            }
            
            catch (Exception ex)
            { 
                m_LastError = ex.Message ;
                Trace.TraceError("RSOPCollector for " + server + " : " + ex.ToString()); 
            }
            return result;
        }
            
        public string ExecuteCommandSync(string command)
        {
            string result=String.Empty;
        
                string mexe = @"cmd.exe";
                string margs = @"/C ";                

                // create the ProcessStartInfo using the command to be executed
                ProcessStartInfo procStartInfo =
                    new ProcessStartInfo(mexe, margs + command);

                // set up output redirection                
                procStartInfo.RedirectStandardOutput = true;
                // UseShellExecute must be false for RedirectStandardOutput to work.
                procStartInfo.UseShellExecute = false;             
                // do not create the black window                
                procStartInfo.CreateNoWindow = true;
               
                using (Process proc = new Process())
                {
                proc.StartInfo = procStartInfo;
                proc.Start();
                // get the output
                result = proc.StandardOutput.ReadToEnd();
                // Output is read to the end before waiting, so a full output pipe cannot block the
                // child while this thread waits for it to exit.
                proc.WaitForExit();
                m_LastExitCode = proc.ExitCode;
                }

        return result ;
        }
    }
}
