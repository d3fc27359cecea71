/*
 * Reads the same HKLM value the auditor reads, trimmed and without its first eight characters, and
 * tests a version string against one table entry. A missing key, an empty result or any traced
 * exception gives an empty string.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;
using SCMLib;

internal sealed class IisRegistryReader {
    public static string ReadVersion() {
        string version = string.Empty;
        try {
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(StringTable.axq(1787415000))) {
            if (key != null) {
                string value = key.GetValue(StringTable.axq(1787415035)).ToString().Trim().Substring(8);
                key.Close();
                if (!string.IsNullOrEmpty(value)) {
                    version = value;
                }
            }
            }
        } catch (System.Exception ex) {
            System.Diagnostics.Trace.TraceError(StringTable.axq(1787394114) + ex.ToString());
        }

        return version;
    }

    public static bool IsVersionMatch(string version) {
        if (string.IsNullOrEmpty(version)) {
            return false;
        }

        // Null or empty input gives false; otherwise the result is true only on an exact,
        // case-sensitive match.
        if (version.Equals(StringTable.axq(1787414809))) {
            return true;
        }

        return false;
    }
}
