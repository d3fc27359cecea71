/*
 * Models one program entry found under a registry uninstall key on a server, keeping its key name,
 * description and install location in the inherited values map plus a set of residual key names.
 * CreateKeyEnumerator gets uninstall parent keys from ResidualRegistryKeySelector, opens each
 * child key, drops those that IsIncludedKey accepts and yields the rest, which the caller owns and
 * must dispose. Identity is textual: ToString formats the fields through the subclass's
 * GetDataType and GetSourceTag, and both Equals and GetHashCode rest on that string.
 */
using Microsoft.Win32;
using EllaVanLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Text.RegularExpressions;
using SCMLib;
using SCMLib.Impl;
using SCMLib.ServerAnalysis;
using SCMLib.Common_Files;
using SCMLib.DataCollecting;
using SCMLib.Properties;

abstract partial class RegistryKeyInfo : Win32_Class
{
    /// <summary>
    /// Server whose name is the first format argument in ToString; set once in the constructor.
    /// </summary>
    private ServerData _server;
    /// <summary>
    /// Starts as an empty set in the constructor; UpdateStringValue copies it into values before
    /// each ToString.
    /// </summary>
    private EllaVanLib.HashSet<string> residualRegistryKeys;
    #region Auxiliary methods

    /// <summary>
    /// Each subclass supplies it, and ToString passes it as the fifth format argument, so entries
    /// from different sources compare unequal even when their key data match.
    /// </summary>
    public abstract string GetSourceTag();

    /// <summary>
    /// The description value is required, since it is read and converted with no existence check,
    /// while a missing location value becomes an empty string.
    /// </summary>
    protected RegistryKeyInfo(WinAPIRegistryKey key, ServerData server)
        : base()
    {
        SetName(key.Name);
        SetLabel(key.GetValue(ApplicationInformationProvider.SoftwareInstallationRemovalDescriptionValueName).ToString());

        string locationValueData = key.ValueExists(ApplicationInformationProvider.SoftwareInstallationRemovalLocationValueName) ?
            key.GetValue(ApplicationInformationProvider.SoftwareInstallationRemovalLocationValueName).ToString() :
            string.Empty;

        SetComment(locationValueData);
        this._server = server;

        SetEntries(new EllaVanLib.HashSet<string>());
    }

    public bool IsSameAs(RegistryKeyInfo other)
    {
        // Two entries count as the same exactly when server name, escaped name, label, comment and
        // source tag all match; other must not be null.
        return this.ToString().Equals(other.ToString());
    }

    public override bool Equals(object obj)
    {
        if (!(obj is RegistryKeyInfo)) return false;
        return IsSameAs(obj as RegistryKeyInfo);
    }

    public override int GetHashCode()
    {
        // Hashes the same string Equals compares, so equal entries always share a hash code in
        // hash-based sets.
        return ToString().GetHashCode();
    }

    public override string ToString()
    {
        // Refreshes values first, so the stored residual list mirrors the current set at the
        // moment of formatting.
        UpdateStringValue();
        return string.Format(GetDataType(), _server.ServerName, AD_Utils.EscapeString(GetName(), ""), AD_Utils.EscapeString(GetLabel(), ""), AD_Utils.EscapeString(GetComment(), ""), GetSourceTag(), "");
    }

    private void UpdateStringValue()
    {
          // Copies the set into a new array, so later changes to the set only show up after the
          // next refresh.
          values["ResidualRegistryKeys"] = (new List<string>(GetEntries())).ToArray();
    }

    /// <summary>
    /// Returns the parents to scan: both the native and the Wow6432Node uninstall keys when the
    /// Wow6432Node path exists, otherwise the native one or none. Any exception is passed to
    /// errorhandler, traced only when it returns true, and turned into an empty result so
    /// enumeration goes on.
    /// </summary>
    static IEnumerable<WinAPIRegistryKey> ResidualRegistryKeySelector(WinAPIRegistryKey item, ErrorHandlerWithPredefinedProvider errorhandler, ServerData serverData)
    {
        IEnumerable<WinAPIRegistryKey> result = null;
        try
        {
            //look for Wow6432Node
            if (item.SubKeyExist(@"Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall"))
            {
                result = new WinAPIRegistryKey[] { 
                    item.OpenSubKey(@"Microsoft\Windows\CurrentVersion\Uninstall", item.liteSam),
                    item.OpenSubKey(@"Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall", item.liteSam) 
                };
            }
            else if (!item.SubKeyExist(@"Microsoft\Windows\CurrentVersion\Uninstall"))
            {
                result = new WinAPIRegistryKey[0];
            }
            else
            {
                result = new WinAPIRegistryKey[] { 
                    item.OpenSubKey(@"Microsoft\Windows\CurrentVersion\Uninstall", item.liteSam) 
                };
            }
        }
        catch (Exception ex)
        {
            string errMsg = String.Format(Resources.SoftwareInstallationRemovalProviderError, ex.Message, item);
            bool trace = errorhandler(errMsg, ServerInfoProvider.GetVaildErrorCodeFromException(ex));
            if (trace)
            {
                Trace.TraceError("SoftwareInstallationRemovalProviderInfo:ResidualRegistryKeySelector() failed.{0}Message:{1}{0}ServerData:{2}", Environment.NewLine, ex, serverData.ServerName);
            }
            result = new WinAPIRegistryKey[0];
        }
        return result;
    }

    protected static bool HasDisabledFlag(WinAPIRegistryKey inKey)
    {
        // An absent value means not disabled; otherwise any nonzero value means disabled, and the
        // cast requires the stored value to be an integer.
        if (!inKey.ValueExists(ApplicationInformationProvider.SoftwareInstallationRemovalNoRemoveValueName))
        {
            return false;
        }
        else
        {
            return (int)inKey.GetValue(ApplicationInformationProvider.SoftwareInstallationRemovalNoRemoveValueName) != 0;
        }
    }

    /// <summary>
    /// Runs lazily: each parent key is disposed when enumeration leaves it, while each yielded
    /// subkey passes to the caller. A child that fails to open is reported through handler and
    /// skipped, so one bad key does not stop the walk.
    /// </summary>
    protected static IEnumerable<WinAPIRegistryKey> CreateKeyEnumerator(WinAPIRegistryKey rootKey, ErrorHandlerWithPredefinedProvider handler, ServerData serverData)
    {
        foreach (var parentKey in ResidualRegistryKeySelector(rootKey, handler, serverData))
        {
            using (parentKey)
            {
                foreach (var subKeyName in parentKey.GetSubKeyNames())
                {
                    WinAPIRegistryKey subKey = null;
                    try
                    {
                        subKey = parentKey.OpenSubKey(subKeyName, rootKey.liteSam);
                        if (IsIncludedKey(subKey))
                        {
                            // Skipped keys are disposed here because they never reach the caller.
                            subKey.Dispose();
                            continue;
                        }
                    }
                    catch (Exception ex)
                    {
                        // subKey is still null when OpenSubKey itself threw.
                        if (subKey != null) subKey.Dispose();
                        string errMsg = String.Format(Resources.SoftwareInstallationRemovalProviderError, ex.Message, subKeyName);
                        bool trace = handler(errMsg, ServerInfoProvider.GetVaildErrorCodeFromException(ex));
                        if (trace)
                        {
                            Trace.TraceError("SoftwareInstallationRemovalProviderInfo:GetResidualRegistryKeys() failed.{0}Message:{1}{0}SubKeyName:{2}{0}ServerData:{3}{0}Parent key:{4}", Environment.NewLine, ex, subKeyName, serverData.ServerName, parentKey);
                        }
                        continue;
                    }
                    //resudial registry key located
                    yield return subKey;
                }
            }
        }
    }

    /// <summary>
    /// A true result makes CreateKeyEnumerator skip the key; a key with no description value always
    /// gets true, which also keeps such keys away from the constructor that needs that value.
    /// </summary>
    public static bool IsIncludedKey(WinAPIRegistryKey inKey)
    {
        if (!inKey.ValueExists(ApplicationInformationProvider.SoftwareInstallationRemovalDescriptionValueName))
        {
            return true;
        }
        if (inKey.ValueExists("") && inKey.GetValue("").ToString() == "")
        {
            return true;
        }
        if (inKey.ValueExists("") && string.Compare(inKey.GetValue("").ToString(), "") == 0)
        {
            return true;
        }
        if (inKey.ValueExists(""))
        {
            return true;
        }
        return Regex.IsMatch(inKey.Name, "", RegexOptions.IgnoreCase);
    }

    public string GetName()
    {
        return values["Name"].ToString();
    }

    private void SetName(string name)
    {
        values["Name"] = name;
    }

    public string GetComment()
    {
        return values["InstallationLocation"].ToString();
    }

    private void SetComment(string comment)
    {
        values["InstallationLocation"] = comment;
    }

    public EllaVanLib.HashSet<string> GetEntries()
    {
        // Returns the live set, so names callers add to it are written into values on the next
        // ToString.
        return residualRegistryKeys;
    }

    private void SetEntries(EllaVanLib.HashSet<string> entries)
    {
        residualRegistryKeys = entries;
    }

    public string GetLabel()
    {
        return values["Description"].ToString();
    }

    private void SetLabel(string label)
    {
        values["Description"] = label;
    }

    #endregion Auxiliary methods
}
