using System;

namespace SCMLib.ServerSessions
{
    /// <summary>
    /// An error of saving a server's data into the database.
    /// </summary>
    [Serializable]
    public class DatabaseError : Error
    {
        public DatabaseError()
        {
        }

        public DatabaseError(SeverityLevel severity, string serverName, string text)
            : base(severity, serverName, text)
        {
        }
    }
}
