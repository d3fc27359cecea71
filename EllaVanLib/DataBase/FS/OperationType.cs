namespace EllaVanLib.DataBase.FS
{
    /// <summary>
    /// What an event says was done to an object.
    /// </summary>
    public enum OperationType
    {
        optNone = 0,
        Created,
        Modified,
        Deleted
    }
}
