using SCMLib.EventAnalysis.ObjectAccess;

/// <summary>
/// Base of the object-access parsers of the Windows Server 2003 Security log: object open (560),
/// handle closed (562) and object access (567), whose handles are written in hex ("0x..").
/// The subclass turns the access text into a mask for its kind of object.
/// </summary>
internal abstract class RegistryAccessParserBase : ObjectHandleEvent
{
    protected override void SetKeys()
    {
        if (EventId == 560)
        {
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

        if (EventId == 567)
        {
            HandleIdKey = StringTable.axq(1787414737);
            PrimaryUserKey = StringTable.axq(1787409680);
            PrimaryDomainKey = StringTable.axq(1787409669);
            ClientUserKey = StringTable.axq(1787409678);
            ClientDomainKey = StringTable.axq(1787409715);
            UsedMaskKey = StringTable.axq(1787409700);
            return;
        }

        if (EventId == 562)
        {
            HandleIdKey = StringTable.axq(1787414737);
        }
    }
}
