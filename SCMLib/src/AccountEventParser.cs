using System.Collections.Generic;

internal sealed class AccountEventParser : AccountEventParserBase
{
    public AccountEventParser()
    {
        validEvents = new List<int>(new int[] { 4720, 4723, 4724, 4726, 4731, 4732, 4733, 4734, 4735, 4738, 4781 });
    }

    protected override void ResolvePartValue()
    {
        if (!string.IsNullOrEmpty(apa))
        {
            strParts.TryGetValue(apa, out apb);
        }
    }

    protected override void SetKeys()
    {
        if (EventId == 4732 || EventId == 4733)
        {
            aow = StringTable.axq(1787409764);
            aox = StringTable.axq(1787409680);
            aou = StringTable.axq(1787414746);
            apa = StringTable.axq(1787414737);
        }
        if (EventId == 4731 || EventId == 4734 || EventId == 4720 || EventId == 4726)
        {
            aow = StringTable.axq(1787414639);
            aox = StringTable.axq(1787409736);
            aou = StringTable.axq(1787414700);
        }
        if (EventId == 4738)
        {
            aow = StringTable.axq(1787409736);
            aox = StringTable.axq(1787409764);
            aou = StringTable.axq(1787414737);
        }
        if (EventId == 4735)
        {
            aow = StringTable.axq(1787414639);
            aox = StringTable.axq(1787409736);
            aou = StringTable.axq(1787414700);
        }
        if (EventId == 4723 || EventId == 4724)
        {
            aow = StringTable.axq(1787414639);
            aox = StringTable.axq(1787409736);
            aou = StringTable.axq(1787414700);
            aov = StringTable.axq(1787414737);
        }
        if (EventId == 4781)
        {
            aow = StringTable.axq(1787409736);
            aox = StringTable.axq(1787409764);
            aou = StringTable.axq(1787414737);
            ape = StringTable.axq(1787414700);
            apc = StringTable.axq(1787414737);
        }
    }
}
