/*
 * A node error listener that appends each reported exception unchanged to the caller's collection,
 * with no server name and no tracing.
 */
using System;
using System.Collections.Generic;

namespace SCMLib.ServerAnalysis
{
    public class ErrorsToList2 : INodeErrorListener
    {
        private ICollection<Exception> errList = new List<Exception>();
        public ErrorsToList2(ICollection<Exception> errList)
        {
            this.errList = errList;
        }

        public void OnError(Exception ex)
        {
            errList.Add(ex);
        }
    }
}
