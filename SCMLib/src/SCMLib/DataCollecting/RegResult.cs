namespace SCMLib.DataCollecting
{
    /// <summary>
    /// Disposition that RegCreateKeyEx reports: whether it made the key or opened an existing one.
    /// </summary>
    public enum RegResult
    {
        CreatedNewKey = 1,
        OpenedExistingKey = 2
    }
}
