using System.Collections.Generic;

/// <summary>
/// An installer event of the Application log: a product installed (11707) or removed (11724).
/// The user comes from the event's user field; the product from its first insertion string
/// (STR0, as the collector writes it).
/// </summary>
internal sealed class MsiInstallerEvent : EventFieldParser
{
    public MsiInstallerEvent()
    {
        validEvents = new List<int>(new int[] { 11707, 11724 });
    }

    protected override void SetKeys()
    {
        objectKey = "STR0";
    }

    public string GetProductName()
    {
        return ObjectValue();
    }
}
