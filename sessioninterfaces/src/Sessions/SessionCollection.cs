namespace sessioninterfaces.Sessions
{
    /// <summary>
    /// The sessions a SessionManager keeps, with the add and remove events of Collection.
    /// </summary>
    public class SessionCollection<T> : sessioninterfaces.Collection.Collection<T>
    {
    }
}
