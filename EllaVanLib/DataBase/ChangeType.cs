namespace EllaVanLib.DataBase
{
    /// <summary>
    /// What happened to a configuration object. Stored in the database as an integer.
    /// Callers spell the same meaning in several ways; every spelling of one meaning
    /// is an alias of one value, so that comparisons between them hold.
    /// </summary>
    public enum ChangeType
    {
        Undefined = 0,

        Added = 1,
        Add = Added,
        Create = Added,
        CREATED = Added,
        CreatedEvent = Added,
        ePropAdded = Added,

        Removed = 2,
        Remove = Removed,
        Delete = Removed,
        Deleted = Removed,
        DELETED = Removed,
        RemovedEvent = Removed,
        ePropRemoved = Removed,

        Modified = 3,
        Modify = Modified,
        MODIFIED = Modified,
        ModifiedEvent = Modified,
        ctModified = Modified,
        edit = Modified,
        ePropModified = Modified,

        /// <summary>An object was opened (read access) without being changed.</summary>
        Open = 4
    }
}
