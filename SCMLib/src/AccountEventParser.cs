/*
 * Picks, per event ID, the string-table keys used to read user, domain, target and member values
 * from an event's named parts. SetKeys chooses those key names from EventId. ResolvePartValue then
 * looks up memberKey in strParts, so it can only find a member after SetKeys has set memberKey.
 */
using System.Collections.Generic;

internal sealed class AccountEventParser : AccountEventParserBase
{
    public AccountEventParser()
    {
        // There are eleven event IDs here, and each one has a matching branch in SetKeys.
        validEvents = new List<int>(new int[] { 4720, 4723, 4724, 4726, 4731, 4732, 4733, 4734, 4735, 4738, 4781 });
    }

    protected override void ResolvePartValue()
    {
        // Only 4732 and 4733 set memberKey, so other events skip this lookup; a missing key leaves
        // memberName at its default.
        if (!string.IsNullOrEmpty(memberKey))
        {
            strParts.TryGetValue(memberKey, out memberName);
        }
    }

    protected override void SetKeys()
    {
        // The ID sets tested below never overlap, so at most one of these separate ifs runs per
        // event; any other ID leaves the keys unchanged.
        if (EventId == 4732 || EventId == 4733)
        {
            userKey = StringTable.axq(1787409764);
            domainKey = StringTable.axq(1787409680);
            targetNameKey = StringTable.axq(1787414746);
            memberKey = StringTable.axq(1787414737);
        }
        if (EventId == 4731 || EventId == 4734 || EventId == 4720 || EventId == 4726)
        {
            userKey = StringTable.axq(1787414639);
            domainKey = StringTable.axq(1787409736);
            targetNameKey = StringTable.axq(1787414700);
        }
        if (EventId == 4738)
        {
            userKey = StringTable.axq(1787409736);
            domainKey = StringTable.axq(1787409764);
            targetNameKey = StringTable.axq(1787414737);
        }
        if (EventId == 4735)
        {
            userKey = StringTable.axq(1787414639);
            domainKey = StringTable.axq(1787409736);
            targetNameKey = StringTable.axq(1787414700);
        }
        // These use the same three keys as the 4735 block, plus targetDomainKey.
        if (EventId == 4723 || EventId == 4724)
        {
            userKey = StringTable.axq(1787414639);
            domainKey = StringTable.axq(1787409736);
            targetNameKey = StringTable.axq(1787414700);
            targetDomainKey = StringTable.axq(1787414737);
        }
        if (EventId == 4781)
        {
            userKey = StringTable.axq(1787409736);
            domainKey = StringTable.axq(1787409764);
            targetNameKey = StringTable.axq(1787414737);
            // Only 4781 sets ape and apc; apc reuses the same string-table entry as targetNameKey.
            ape = StringTable.axq(1787414700);
            apc = StringTable.axq(1787414737);
        }
    }
}
