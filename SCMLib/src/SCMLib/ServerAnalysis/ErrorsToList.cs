/*
 * A node error listener that turns each reported exception into an Error-severity entry for the
 * server name given at construction. The entry is added to a collection the caller supplies, and
 * the exception is traced.
 */
using System;
using System.Collections.Generic;

namespace SCMLib.ServerAnalysis
{
    public class ErrorsToList : INodeErrorListener
    {
        private ICollection<SCMLib.ServerSessions.Error> errList = new List<SCMLib.ServerSessions.Error>();
        private string serverName;

        public ErrorsToList(string serverName, ICollection<SCMLib.ServerSessions.Error> errList)
        {
            this.serverName = serverName;
            this.errList = errList;
        }

        public void OnError(Exception ex)
        {
            errList.Add(new SCMLib.ServerSessions.Error(SCMLib.ServerSessions.SeverityLevel.Error, serverName, ex.Message));
            Tracer.TraceInfo(ex);
        }
    }
}
