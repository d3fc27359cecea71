/*
 * Builds argument strings and runs MakeCab.exe from the executing assembly's folder, with no
 * window, waiting for it to exit. Compress and CollectEvents each format their arguments, doubling
 * embedded quotes, then pass them to StartMakeCab, which logs errors through Trace instead of
 * throwing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace SCMLib
{
    public class EventCollector
    {
        public EventCollector()
        {
        }

        public void Compress(string filename_uncompr, string m_pathDump)
        {
            // Placeholders are out of order: {2} is the file and {1} the directory, so file a.log
            // and directory C:\d give /d CompressionType=LZX /F "a.log" /L "C:\d".
            string formatStr = "/d CompressionType={0} /F \"{2}\" /L \"{1}\"";
            string metodName = "LZX";

            string dirName;
            string fullName;

            dirName = m_pathDump.Replace("\"", "\"\"");
            fullName = filename_uncompr.Replace("\"", "\"\"");

            string args = string.Format(formatStr, metodName, dirName, fullName);

            StartMakeCab(args);

        }

        public void CollectEvents(CTaskInfo ti)
        {
            string str = "{0} -u \"{1}\"";
            string mode = "-v";

            // A null profileName becomes an empty quoted value, giving -v -u "".
            string strCollectArg = string.Format(str, mode, (ti.profileName ?? string.Empty).Replace("\"", "\"\""));
            StartMakeCab(strCollectArg);
        }

        private void StartMakeCab(string i)
        {
            try
            {
                Trace.TraceInformation("Starting MakeCab");
                ProcessStartInfo info = new ProcessStartInfo();
                info.WorkingDirectory = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                info.FileName = "MakeCab.exe";
                // Checks only the assembly folder, which is also the working directory.
                if (System.IO.File.Exists(System.IO.Path.Combine(info.WorkingDirectory, info.FileName)) == false)
                {
                    throw new Exception("File " + info.FileName + " not found");
                }
                info.Arguments = i;
                info.CreateNoWindow = true;
                info.WindowStyle = ProcessWindowStyle.Hidden;
                using (Process proc = Process.Start(info))
                {
                    Trace.TraceInformation("Shell Processing");
                    // Blocks the caller until MakeCab exits, with no timeout.
                    proc.WaitForExit();
                    Trace.TraceInformation("MakeCab completed");
                }
            }
            catch (Exception e)
            {
                // Errors such as the missing executable are only logged, so callers cannot tell
                // that MakeCab failed.
                Trace.TraceError("Failed: " + e.ToString());
            }
        }

    }
}
