namespace SCMLib.DataCollecting
{
    /// <summary>
    /// Told of a data provider's error on a record; returns true when the error is to be traced.
    /// </summary>
    public delegate bool ErrorHandler(string errorMessage, int errorCode, RecordBuilder record, string providerName);
}
