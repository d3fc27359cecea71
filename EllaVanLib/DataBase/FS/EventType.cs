namespace EllaVanLib.DataBase.FS
{
    /// <summary>
    /// Outcome of an audited event (TYPE field of an event line: S = success, F = failure).
    /// Callers spell each meaning in several ways; all spellings of one meaning are one value.
    /// </summary>
    public enum EventType
    {
        etUndefined = 0,

        /// <summary>Audit success: the access was granted.</summary>
        etSuccess = 1,
        SUCCESS = etSuccess,
        Success = etSuccess,
        On = etSuccess,
        OBJECT_ACCESS = etSuccess,

        /// <summary>Audit failure: the access was refused.</summary>
        etFailure = 2,
        FAILURE = etFailure,
        FailedAccess = etFailure
    }
}
