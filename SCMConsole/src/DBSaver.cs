using System;
using System.Collections.Generic;
using EllaVanLib.DataBase.SC;
using SCMLib.DatabaseManagement;
using SCMLib.ServerSessions;

/// <summary>
/// Stores the changes the scheduled run found for a server in the product database (full
/// edition), under the product as managed object, through the library's database saver.
/// </summary>
internal sealed class DBSaver
{
    private readonly DatabaseSaver saver = new DatabaseSaver();

    public void SaveToDB(SCChanges changes, DateTime snapshotTime, int productId, string productCode, string serverName)
    {
        List<SCChangeElem> elements = new List<SCChangeElem>();
        foreach (SCChangeElem element in changes.changes)
            elements.Add(element);
        saver.SaveToDB(elements, elements.Count, snapshotTime, productCode, serverName, new List<Error>(), sessioninterfaces.SessionStatus.ssSuccess);
    }
}
