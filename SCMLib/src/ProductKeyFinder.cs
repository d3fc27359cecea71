/*
 * Lazily walks the subkeys of a registry key and yields a ProductKeyFinder for each subkey whose
 * WindowsInstaller value exists and converts to a nonzero integer. A failure while reading a
 * subkey is passed to the error handler with its path. It is traced only when the handler returns
 * true, and enumeration then moves on to the next subkey.
 */
using System;
using System.Collections.Generic;
using SCMLib.DataCollecting;
using SCMLib.Properties;
using SCMLib.ServerAnalysis;

/// <summary>
/// Software installed by Windows Installer: the Uninstall entries of a hive marked WindowsInstaller.
/// </summary>
sealed class ProductKeyFinder : RegistryKeyInfo
{
    private const string WindowsInstallerValueName = "WindowsInstaller";

    private ProductKeyFinder(WinAPIRegistryKey key, ServerData serverData)
        : base(key, serverData)
    {
    }

    public override string GetSourceTag()
    {
        return @"Win32_InstalledSoftwareInfo";
    }

    public static IEnumerable<RegistryKeyInfo> EnumerateProducts(WinAPIRegistryKey key, ErrorHandlerWithPredefinedProvider errorHandler, ServerData serverData)
    {
        // The using disposes each subkey when the loop moves past it, that is, after its entry has
        // been yielded and the caller asks for the next one.
        foreach (WinAPIRegistryKey subkey in RegistryKeyInfo.CreateKeyEnumerator(key, errorHandler, serverData))
        using (subkey)
        {
            RegistryKeyInfo description = null;
            try
            {
                // A missing value or a value of 0 skips the subkey. A value Convert.ToInt32 cannot
                // convert throws into the catch below.
                if (subkey.ValueExists(WindowsInstallerValueName) && Convert.ToInt32(subkey.GetValue(WindowsInstallerValueName)) != 0)
                    description = new ProductKeyFinder(subkey, serverData);
            }
            catch (Exception e)
            {
                string errorMessage = string.Format(Resources.SoftwareInstallationRemovalProviderError, e.Message, subkey.Path);
                if (errorHandler(errorMessage, ServerInfoProvider.GetVaildErrorCodeFromException(e)))
                    System.Diagnostics.Trace.TraceError("SoftwareInstallationProvider: {0}: {1} : Path : {2}", Environment.NewLine, e, subkey.Path);
                continue;
            }
            if (description != null)
                yield return description;
        }
    }
}
