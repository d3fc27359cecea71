/*
 * Sets handleId for object-access events from the hex handle value in the parsed event parts, and
 * leaves it unchanged otherwise.
 */
using System;

using EllaVanLib.DataBase.FS;
using SCMLib.EventAnalysis.ObjectAccess;

internal abstract class ObjectHandleEvent : OaEvent
{
    protected override void InitHandleId()
    {
        if (EtValue != EventType.OBJECT_ACCESS)
            return;

        string strHandleId = null;

        if (string.IsNullOrEmpty(HandleIdKey) || !strParts.TryGetValue(HandleIdKey, out strHandleId))
            return;
        
        // Strips the prefix and parses the rest as hex, so "0x1a4" becomes 420.
        handleId = Int64.Parse(strHandleId.Replace("0x", string.Empty), System.Globalization.NumberStyles.AllowHexSpecifier);
    }
}
