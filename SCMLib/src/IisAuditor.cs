/*
 * Turns on IIS auditing for whichever IIS version the computer has. RunAudit first looks up the
 * version in a registry value. If that gives None, it uses the Windows version number instead. It
 * then picks a checker factory for that version and calls EnableAudit only when the checker exists
 * and reports IIS installed. Exceptions are traced and never thrown. A nonempty checker warning is
 * stored with a prefix, and callers read it through GetWarning after RunAudit returns.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;
using SCMLib;
using SCMLib.IIS;

internal sealed class IisAuditor {
    private string warning = string.Empty;

    public IisAuditor() {
    }

    internal void RunAudit() {
        System.Diagnostics.Trace.TraceInformation(StringTable.axq(1787415279));
        try {
            // The registry lookup runs first; GetChecker falls back to the OS version only when it
            // receives None.
            SCMLib.IIS.IISChecker checker = GetChecker(GetVersionFromRegistry());
            if (!IsCheckerUsable(checker)) {
                return;
            }

            checker.EnableAudit();
            // Warning is read after EnableAudit, so warnings produced while enabling are kept. An
            // empty warning leaves any previously stored one unchanged.
            if (!string.IsNullOrEmpty(checker.Warning)) {
                SetWarning(StringTable.axq(1787415048) + checker.Warning);
            }
        } catch (System.Exception ex) {
            // Failures in version lookup, checker creation or enabling are traced and swallowed,
            // so the closing trace still runs.
            System.Diagnostics.Trace.TraceError(StringTable.axq(1787415080) + ex.ToString());
        }

        System.Diagnostics.Trace.TraceInformation(StringTable.axq(1787415105));
    }

    /// <summary>
    /// A null checker (no factory for the version) or one reporting IIS not installed gives false
    /// with a trace, and RunAudit then returns without enabling anything.
    /// </summary>
    private bool IsCheckerUsable(SCMLib.IIS.IISChecker checker) {
        if (checker == null) {
            System.Diagnostics.Trace.TraceInformation(StringTable.axq(1787415136));
            return false;
        }

        if (!checker.IsIISInstalled()) {
            System.Diagnostics.Trace.TraceInformation(StringTable.axq(1787414925));
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns IIS checker for the specified IIS version
    /// </summary>
    /// <param name="iisVersion">IIS version for which checker is requested</param>
    /// <returns>IIS Checker for the specified IIS version</returns>
    private SCMLib.IIS.IISChecker GetChecker(IisVersion iisVersion) {
        if (iisVersion == IisVersion.None) {
            iisVersion = GetVersionFromOs();
        }

        IisCheckerFactoryBase factory = null;
        // IIS 6.0 uses IisCheckerFactory2, while 7.0 and 7.5 share IisCheckerFactory. None or any
        // other value leaves factory null, and the method returns null.
        switch (iisVersion) {
        case IisVersion.IIS6_0:
            factory = new IisCheckerFactory2();
            break;
        case IisVersion.IIS7_0:
        case IisVersion.IIS7_5:
            factory = new IisCheckerFactory();
            break;
        }

        if (factory == null) {
            return null;
        }

        return factory.CreateChecker();
    }

    /// <summary>
    /// Maps the NT version number to an IIS version: 5.2 gives IIS6_0, 6.0 gives IIS7_0 and 6.1
    /// gives IIS7_5. For example, major 6 and minor 1 select IIS7_5. Any other number, or a non-NT
    /// platform, gives None.
    /// </summary>
    private IisVersion GetVersionFromOs() {
        IisVersion version = IisVersion.None;
        System.OperatingSystem os = System.Environment.OSVersion;
        int major = os.Version.Major;
        int minor = os.Version.Minor;
        if (os.Platform == System.PlatformID.Win32NT) {
            switch (major) {
            case 5:
                if (minor == 2) {
                    version = IisVersion.IIS6_0;
                }

                break;
            case 6:
                switch (minor) {
                case 0:
                    version = IisVersion.IIS7_0;
                    break;
                case 1:
                    version = IisVersion.IIS7_5;
                    break;
                }

                break;
            }
        }

        System.Diagnostics.Trace.TraceInformation(StringTable.axq(1787414950) + version.ToString());
        return version;
    }

    /// <summary>
    /// Trims the stored string, drops its first eight characters and compares the rest with three
    /// table strings. The key is closed in finally before the comparison. Any exception, such as a
    /// missing value or a string shorter than eight characters, is traced and leaves None, which
    /// makes GetChecker use the OS version.
    /// </summary>
    private IisVersion GetVersionFromRegistry() {
        IisVersion version = IisVersion.None;
        try {
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(StringTable.axq(1787415000));
            if (key != null) {
                string value;
                try {
                    value = key.GetValue(StringTable.axq(1787415035)).ToString().Trim().Substring(8);
                } finally {
                    key.Close();
                }
                if (!string.IsNullOrEmpty(value)) {
                    if (value == StringTable.axq(1787414807)) {
                        version = IisVersion.IIS6_0;
                    } else if (value == StringTable.axq(1787414809)) {
                        version = IisVersion.IIS7_0;
                    } else if (value == StringTable.axq(1787414787)) {
                        version = IisVersion.IIS7_5;
                    }
                }
            }
        } catch (System.Exception ex) {
            System.Diagnostics.Trace.TraceError(StringTable.axq(1787414837) + ex.ToString());
        }

        System.Diagnostics.Trace.TraceInformation(StringTable.axq(1787414867) + version.ToString());
        return version;
    }

    /// <summary>
    /// Stays empty until RunAudit stores a checker warning; RunAudit never resets it.
    /// </summary>
    internal string GetWarning() {
        return warning;
    }

    private void SetWarning(string value) {
        warning = value;
    }
}
