namespace SCMLib.DataCollecting
{
    /// <summary>
    /// What a snapshot leaves out: whole managed objects, whole servers and single objects.
    /// </summary>
    public interface IOmitStore
    {
        bool IsMOMatch(string managedObjectName);
        bool IsServerMatch(string serverName);
        bool IsObjMatch(string objectPath);
    }
}
