namespace SCMLib.ComputerCollections
{
    /// <summary>
    /// Kind of directory object a managed object's computers come from. DataProcessor names the
    /// type (an alias) but uses none of its values.
    /// </summary>
    public enum ADType
    {
    }
}
