/*
 * A serializable server node whose static CollectNodeInfo hands the server name and error list to
 * a new ServerHelper and returns its result.
 */
using System;
using System.Collections.Generic;

namespace SCMLib.ServerAnalysis
{
    [Serializable]
    public class BaseNode : ServerNode
    {

        public static BaseNode CollectNodeInfo(string serverName, List<SCMLib.ServerSessions.Error> errList)
        {
            var helper = new ServerHelper();

            return helper.CollectNodeInfo(serverName, errList);
        }
    }
}
