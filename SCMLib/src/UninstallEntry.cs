/*
 * Lazily turns each subkey of a registry key into an UninstallEntry, skipping subkeys that carry
 * the disabled flag. A subkey whose entry cannot be built is reported to the error handler and
 * skipped. Each subkey is disposed after its turn.
 */
using System;
using System.Collections.Generic;
using SCMLib.DataCollecting;
using SCMLib.ServerAnalysis;
using SCMLib.Properties;

sealed partial class UninstallEntry : RegistryKeyInfo
{
    public override string GetSourceTag()
    {
        return @"Win32_SoftwareContentInfo";
    }

    /// <summary>
    /// Nothing is read until the caller iterates, and stopping early still disposes the current
    /// subkey.
    /// </summary>
    public static IEnumerable<RegistryKeyInfo> EnumerateUninstallEntries(WinAPIRegistryKey key, ErrorHandlerWithPredefinedProvider errorHandler, ServerData serverData)
    {
        foreach (WinAPIRegistryKey subkey in RegistryKeyInfo.CreateKeyEnumerator(key, errorHandler, serverData))
        using (subkey)
        {
            RegistryKeyInfo description = null;
            try
            {
                if (!RegistryKeyInfo.HasDisabledFlag(subkey))
                    description = new UninstallEntry(subkey, serverData);
            }
            catch (Exception e)
            {
                string errorMessage = string.Format(Resources.SoftwareInstallationRemovalProviderError, e.Message, subkey.Path);
                // The handler's result only decides whether the exception is also traced. The
                // subkey is skipped either way.
                if (errorHandler(errorMessage, ServerInfoProvider.GetVaildErrorCodeFromException(e)))
                {
                    System.Diagnostics.Trace.TraceError(@"SCM_CollecEng: SoftwareInstallationProvider: {0}: {1} : Path : {2} : ServerName : {3}", System.Environment.NewLine, e, subkey.Path, serverData.ServerName);
                }
                continue;
            }

            // Null here means the subkey had the disabled flag.
            if (description == null) continue;
            yield return description;
        }
    }
}
