namespace SCMLib.Agent.Operations
{
    /// <summary>
    /// How an operation's value travels back: serialized to XML, or as generic file data (files).
    /// </summary>
    public enum ReturnedValueType
    {
        XmlSerializable,
        GFD
    }
}
