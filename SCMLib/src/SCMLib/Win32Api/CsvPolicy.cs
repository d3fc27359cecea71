using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using static EllaVanLib.Audit.Policy;

namespace SCMLib.Win32Api
{
    /// <summary>
    /// Writes the granular audit policy the way auditpol.exe restores it from a CSV backup, so that the
    /// setting also lands where the security policy keeps it (Windows 7 / 2008 R2 and later).
    /// </summary>
    public class CsvPolicy : GranularPolicy
    {
        public override void SetAuditSubcategoryInformation(AuditEventOption option, Guid[] subcategories)
        {
            string csv = Path.Combine(Path.GetTempPath(), "auditpol" + Guid.NewGuid().ToString("N") + ".csv");
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Machine Name,Policy Target,Subcategory,Subcategory GUID,Inclusion Setting,Exclusion Setting,Setting Value");
            foreach (Guid subcategory in subcategories)
                sb.AppendLine(string.Format(",System,,{0},,,{1}", subcategory.ToString("B"), (int)option));
            File.WriteAllText(csv, sb.ToString(), Encoding.Unicode);
            try
            {
                ProcessStartInfo start = new ProcessStartInfo(Path.Combine(Environment.SystemDirectory, "auditpol.exe"), "/restore /file:\"" + csv + "\"");
                start.UseShellExecute = false;
                start.CreateNoWindow = true;
                using (Process p = Process.Start(start))
                {
                    p.WaitForExit();
                    if (p.ExitCode != 0)
                        throw new InvalidOperationException("auditpol.exe /restore failed with exit code " + p.ExitCode);
                }
            }
            finally
            {
                File.Delete(csv);
            }
        }
    }
}
