/*
 * Parses event log lines for events 6005 and 6006 and keeps the line's EventType part as the event
 * value. SetLine parses through the base class first, then reads the value.
 */
using System.Collections.Generic;
using SCMLib.EventAnalysis;

sealed class SystemStartStopEvent : ParsedEventBase
{
    private string reason;
    protected string keyName = "EventType";

    public SystemStartStopEvent()
    {
        validEvents = new List<int>(new int[] { 6005, 6006 });
    }

    public override void SetLine(string s)
    {            base.SetLine(s);
        // For other event IDs, reason keeps its previous value.
        if (!isValidEvent()) return;

        ReadEventValue();
    }

    protected override void SetKeys()
    {
    }

    public string GetEventValue()
    {
        return reason;
    }

    public void SetEventValue(string newReason)
    {
        reason = newReason;
    }

    private void ReadEventValue()
    {
        if (!string.IsNullOrEmpty(keyName))
            strParts.TryGetValue(keyName, out reason);
    }
}
