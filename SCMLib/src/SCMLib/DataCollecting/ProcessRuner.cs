using System;
using System.Diagnostics;
using System.IO;
using SCMLib.ServerAnalysis;

namespace SCMLib.DataCollecting
{
    /// <summary>
    /// Runs a command-line tool against a computer (its name given with /s) and hands back its output.
    /// </summary>
    public class ProcessRuner
    {
        private readonly ServerData comp;

        public ProcessRuner(ServerData comp)
        {
            this.comp = comp;
        }

        public ServerData Comp
        {
            get { return comp; }
        }

        /// <summary>
        /// Runs the tool to its end and returns a reader over what it wrote.
        /// </summary>
        public StreamReader Run(string fileName, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(fileName, "/s " + comp.ServerName + " " + arguments);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.CreateNoWindow = true;
            using (Process p = Process.Start(info))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return new StreamReader(new MemoryStream(System.Text.Encoding.Unicode.GetBytes(output)), System.Text.Encoding.Unicode);
            }
        }
    }
}
