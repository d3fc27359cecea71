/*
 * Chooses, for each account event ID, the insertion-string keys that hold the acting user and
 * domain, the target name and, for some IDs, a member or target domain. SetKeys only assigns key
 * names. ResolvePartValue then looks the member name up in strParts, and does so only when a
 * member key is set.
 */
using System.Collections.Generic;

/// <summary>
/// Parser of the account events of the older Security log (Windows 2000/2003 numbering:
/// users 624-630, 642, groups 631-641, 685 rename), the counterpart of AccountEventParser.
/// </summary>
internal sealed class PrimaryEventParser : AccountEventParserBase
{
    public PrimaryEventParser()
    {
        validEvents = new List<int>(new int[] { 624, 626, 627, 628, 629, 630, 631, 632, 633, 634, 635, 636, 637, 638, 639, 640, 641, 642, 685 });
    }

    /// <summary>
    /// In this SetKeys only IDs 636 and 637 assign memberKey. A key missing from strParts makes
    /// TryGetValue set memberName to null.
    /// </summary>
    protected override void ResolvePartValue()
    {
        if (!string.IsNullOrEmpty(memberKey))
        {
            strParts.TryGetValue(memberKey, out memberName);
        }
    }

    protected override void SetKeys()
    {
        // IDs with no case of their own (624, 626, 629–635, 638–642) use the default keys. 627 and
        // 628 also set a target domain key, and 685 sets ape and apc as well.
        switch (EventId)
        {
            case 636:
            case 637:
                userKey = StringTable.axq(1787409736);
                domainKey = StringTable.axq(1787409764);
                targetNameKey = StringTable.axq(1787414746);
                memberKey = StringTable.axq(1787414737);
                break;
            case 627:
            case 628:
                userKey = StringTable.axq(1787409903);
                domainKey = StringTable.axq(1787414639);
                targetNameKey = StringTable.axq(1787414700);
                targetDomainKey = StringTable.axq(1787414737);
                break;
            case 685:
                userKey = StringTable.axq(1787409736);
                domainKey = StringTable.axq(1787409764);
                targetNameKey = StringTable.axq(1787414737);
                ape = StringTable.axq(1787414700);
                apc = StringTable.axq(1787414737);
                break;
            default:
                userKey = StringTable.axq(1787409903);
                domainKey = StringTable.axq(1787414639);
                targetNameKey = StringTable.axq(1787414700);
                break;
        }
    }
}
