/*
 * Picks which named fields to read for object-access events 560 and 562, then uses them to fill in
 * the handle id. SetKeys assigns the key names for the current EventId. InitHandleId then looks up
 * HandleIdKey in strParts and parses the result. So the keys must be set before the handle is
 * read.
 */
using System.Globalization;
using EllaVanLib.DataBase.FS;

internal abstract class HandleObjectEvent : SCMLib.EventAnalysis.ObjectAccess.OaEvent {
    protected override void SetKeys() {
        // For event 560 every key is assigned and the method returns early, so the 562 branch is
        // never checked.
        if (EventId == 560) {
            ObjectTypeKey = StringTable.axq(1787414737);
            ObjectNameKey = StringTable.axq(1787414746);
            HandleIdKey = StringTable.axq(1787409903);
            PrimaryUserKey = StringTable.axq(1787409680);
            PrimaryDomainKey = StringTable.axq(1787409669);
            ClientUserKey = StringTable.axq(1787409678);
            ClientDomainKey = StringTable.axq(1787409715);
            RequestedMaskKey = StringTable.axq(1787409700);
            return;
        }

        // Event 562 sets only the handle key; any other id leaves the keys as they were.
        if (EventId == 562) {
            HandleIdKey = StringTable.axq(1787414737);
        }
    }

    protected override void InitHandleId() {
        // A handle is read only when EtValue is On.
        if (EtValue != EllaVanLib.DataBase.FS.EventType.On) {
            return;
        }

        string handleText = null;
        // If the key is empty or missing from strParts, handleId keeps its previous value.
        if (!string.IsNullOrEmpty(HandleIdKey) && strParts.TryGetValue(HandleIdKey, out handleText)) {
            // Text that is not a plain integer makes long.Parse throw instead of being skipped.
            handleId = long.Parse(handleText, System.Globalization.NumberStyles.Integer);
        }
    }
}
