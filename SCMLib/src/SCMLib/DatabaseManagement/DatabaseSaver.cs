/*
 * Writes a session's changes to the database through one ChangeDbWriter held per instance. Each
 * save first initializes the database structure for the managed object, then hands the batch with
 * its count, session time, server, errors and status to the writer.
 */
using System;
using System.Collections.Generic;
using SCMLib.ServerSessions;

namespace SCMLib.DatabaseManagement
{
    public class DatabaseSaver
    {
        ChangeDbWriter m_dm = new ChangeDbWriter();

        public DatabaseSaver()
        {
        }

        public void SaveToDB( IEnumerable<EllaVanLib.DataBase.SC.SCChangeElem> changes, int changesCount, DateTime sessionTime, string managedObject, string serverName,
                                ICollection<Error> sessionErrors, sessioninterfaces.SessionStatus sessionStatus )
        {
            // Runs on every save, not once per instance.
            CreateDBStructure( managedObject );
            m_dm.WriteChangeBatch( changes.GetEnumerator(), changesCount, sessionTime, managedObject, serverName, sessionErrors, sessionStatus );
        }

        public void CreateDBStructure( string managedObject )
        {
            m_dm.InitializeDatabase( managedObject );
        }
    }
}
