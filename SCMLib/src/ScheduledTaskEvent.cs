/*
 * Maps scheduled-task event ids to the field names EventFieldParser should extract.
 */
using System.Collections.Generic;

internal sealed class ScheduledTaskEvent : EventFieldParser {
    public ScheduledTaskEvent() {
        // Ids not in this list are not accepted as scheduled-task events.
        validEvents = new System.Collections.Generic.List<int>(new int[] { 4698, 4700, 4701, 4702, 4699, 106, 140, 141, 142 });
    }

    protected override void SetKeys() {
        // An id with no case below leaves every key unassigned.
        switch (EventId) {
        // Event 4698, the 4700–4702 group and 4699 all assign the same three table entries to the
        // user, domain and subject keys.
        case 4698:
            userKey = StringTable.axq(1787414737);
            domainKey = StringTable.axq(1787414746);
            subjectKey = StringTable.axq(1787414639);
            break;

        case 4700:
        case 4701:
        case 4702:
            userKey = StringTable.axq(1787414737);
            domainKey = StringTable.axq(1787414746);
            subjectKey = StringTable.axq(1787414639);
            break;

        case 4699:
            userKey = StringTable.axq(1787414737);
            domainKey = StringTable.axq(1787414746);
            subjectKey = StringTable.axq(1787414639);
            break;

        // These ids set no user or domain key. Their objectKey uses the same table entry that the
        // other ids use for userKey.
        case 106:
        case 140:
        case 141:
        case 142:
            subjectKey = StringTable.axq(1787414700);
            objectKey = StringTable.axq(1787414737);
            break;
        }
    }
}
