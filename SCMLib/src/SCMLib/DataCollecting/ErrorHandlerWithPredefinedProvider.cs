namespace SCMLib.DataCollecting
{
    /// <summary>
    /// Error callback of a provider that already knows its record and name; returns true when the
    /// error is to be traced.
    /// </summary>
    public delegate bool ErrorHandlerWithPredefinedProvider(string errorMessage, int errorCode);
}
