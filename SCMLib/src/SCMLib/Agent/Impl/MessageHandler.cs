using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using SCMLib.Agent.Operations;
using SCMLib.Impl;

namespace SCMLib.Agent.Impl
{
    /// <summary>
    /// The agent's dispatcher: keeps the open sessions and the long operations started for them,
    /// which the managing operations look up by id.
    /// </summary>
    /// <remarks>
    /// Its thread scans the sessions' message folders under the agent's messages directory: a new
    /// folder named by a session id opens a session, and each client message is read in turn, its
    /// operation created from the message's command type and performed. A quick operation is
    /// answered with its value; a long one is answered with its id and kept, so that the client
    /// polls its status and result and finally cleans it up. Closing a session (or a session that
    /// outlives its maximum duration) aborts its operations and removes its folder.
    /// </remarks>
    public class MessageHandler : ThreadWrapper
    {
        private readonly HashSet<Guid> closedSessions = new HashSet<Guid>();
        private readonly AgentConfigurator configurator = AgentConfigurator.GetInstance();

        /// <summary>
        /// Pause between two scans of the message folders, in milliseconds.
        /// </summary>
        public int ScanInterval = 200;

        protected readonly Dictionary<Guid, AgentSession> sessions = new Dictionary<Guid, AgentSession>();
        protected readonly Dictionary<Guid, ILongOperation> operations = new Dictionary<Guid, ILongOperation>();

        /// <summary>
        /// The open session with the id; KeyNotFoundException when there is none.
        /// </summary>
        public AgentSession GetSession(Guid sessionId)
        {
            lock (sessions)
            {
                return sessions[sessionId];
            }
        }

        /// <summary>
        /// The open session with the id, null when there is none.
        /// </summary>
        public AgentSession GetAgentSessionById(Guid sessionId)
        {
            AgentSession session;
            lock (sessions)
            {
                return sessions.TryGetValue(sessionId, out session) ? session : null;
            }
        }

        /// <summary>
        /// The long operation with the id, null when there is none.
        /// </summary>
        public ILongOperation GetOperation(Guid operationId)
        {
            ILongOperation op;
            lock (operations)
            {
                return operations.TryGetValue(operationId, out op) ? op : null;
            }
        }

        /// <summary>
        /// Forgets the long operation with the id, aborting it when it still runs; an unknown id
        /// does nothing.
        /// </summary>
        public void RemoveOperation(Guid operationId)
        {
            ILongOperation op;
            lock (operations)
            {
                if (!operations.TryGetValue(operationId, out op))
                    return;
                operations.Remove(operationId);
            }
            AgentSession session = GetAgentSessionById(op.SessionId);
            if (session != null)
                session.Operations.Remove(operationId);
            if (op.GetOperationStatus() != OperationStatusType.Finished)
                op.Abort();
        }

        protected override void ThreadImpl()
        {
            while (!IsStopRequested)
            {
                try
                {
                    OpenNewSessions();
                    foreach (AgentSession session in OpenSessions())
                    {
                        if (IsStopRequested)
                            break;
                        if (session.Overrunning > 0)
                        {
                            Tracer.TraceFormatInfo("Session {0} outlived its maximum duration and is closed", session.SessionId);
                            session.Close();
                        }
                        else
                        {
                            try
                            {
                                HandleMessages(session);
                            }
                            catch (Exception e)
                            {
                                // A message that cannot be read or answered would stop the session
                                // at the same place on every scan: the session is closed instead.
                                Tracer.TraceFormatInfo("Session {0} failed and is closed: {1}", session.SessionId, e);
                                session.Close();
                            }
                        }
                        if (!session.IsOpened)
                            ForgetSession(session);
                    }
                }
                catch (Exception e)
                {
                    Tracer.TraceFormatInfo("Message handler: {0}", e);
                }
                Thread.Sleep(ScanInterval);
            }

            foreach (AgentSession session in OpenSessions())
            {
                session.Close();
                ForgetSession(session);
            }
        }

        private List<AgentSession> OpenSessions()
        {
            lock (sessions)
            {
                return new List<AgentSession>(sessions.Values);
            }
        }

        /// <summary>
        /// Opens a session for every folder named by a session id that is neither open nor closed.
        /// </summary>
        private void OpenNewSessions()
        {
            string root = configurator.AgentLocalMessagesDirectory;
            if (!Directory.Exists(root))
                return;
            foreach (string dir in Directory.GetDirectories(root))
            {
                Guid sessionId;
                try
                {
                    sessionId = new Guid(Path.GetFileName(dir));
                }
                catch (FormatException)
                {
                    continue;
                }
                lock (sessions)
                {
                    if (sessions.ContainsKey(sessionId) || closedSessions.Contains(sessionId))
                        continue;
                }
                AgentSession session = new AgentSession(sessionId);
                try
                {
                    session.Open();
                }
                catch (Exception e)
                {
                    Tracer.TraceFormatInfo("Cannot open session {0}: {1}", sessionId, e);
                    continue;
                }
                lock (sessions)
                {
                    sessions[sessionId] = session;
                }
                Tracer.TraceFormatInfo("Session {0} opened", sessionId);
            }
        }

        /// <summary>
        /// Answers every message waiting in the session's folder.
        /// </summary>
        private void HandleMessages(AgentSession session)
        {
            while (session.IsOpened && !IsStopRequested)
            {
                AgentMessage request = session.TryReadMessage();
                if (request == null)
                    return;
                AgentMessage reply = Handle(session, request);
                if (!session.IsOpened)
                    return;
                try
                {
                    session.SendMessage(reply);
                }
                catch (Exception e)
                {
                    // The value could not be written (it does not serialize here): the client is
                    // answered with the failure instead of waiting for a reply that never comes.
                    Tracer.TraceFormatInfo("Cannot send the reply to {0}: {1}", request.CommandType, e);
                    AgentMessage failure = new AgentMessage(session.SessionId);
                    failure.CommandType = request.CommandType;
                    failure.CommandStatus = new CommandStatus(ResultType.Failure, e.ToString());
                    session.SendMessage(failure);
                }
            }
        }

        /// <summary>
        /// Performs the request's operation and builds the reply: a quick operation's status and
        /// value, a long operation's id (the operation is kept for the polls), or the failure to
        /// create the operation.
        /// </summary>
        internal AgentMessage Handle(AgentSession session, AgentMessage request)
        {
            AgentMessage reply = new AgentMessage(session.SessionId);
            reply.CommandType = request.CommandType;
            Operation op;
            try
            {
                op = Operation.GetInstanceFromTypeName(request.CommandType, session.SessionId);
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo("Cannot create operation {0}: {1}", request.CommandType, e);
                reply.CommandStatus = new CommandStatus(ResultType.Failure, e.ToString());
                return reply;
            }

            IOpManagement managing = op as IOpManagement;
            if (managing != null)
                managing.MessageHandler = this;

            ILongOperation longOp = op as ILongOperation;
            if (longOp != null)
            {
                lock (operations)
                {
                    operations[op.OperationId] = longOp;
                }
                session.Operations.Add(op.OperationId);
            }

            op.Perform(request.Payload);

            if (longOp != null)
            {
                reply.CommandStatus = new CommandStatus(ResultType.Success, null);
                reply.Payload = op.OperationId;
                return reply;
            }

            OperationResult result = op.GetOperationResult();
            reply.CommandStatus = new CommandStatus(result.ResultStatus, result.ResultExceptionString);
            reply.Payload = result.ReturnedValue;
            return reply;
        }

        /// <summary>
        /// Drops a closed session: its operations are aborted and forgotten and its folder removed,
        /// and a folder of that id left behind is not taken for a new session.
        /// </summary>
        private void ForgetSession(AgentSession session)
        {
            lock (sessions)
            {
                sessions.Remove(session.SessionId);
                closedSessions.Add(session.SessionId);
            }
            foreach (Guid operationId in new List<Guid>(session.Operations))
                RemoveOperation(operationId);
            try
            {
                string dir = session.GetLocalSessionPath();
                if (Directory.Exists(dir))
                    Directory.Delete(dir, true);
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo("Cannot remove the folder of session {0}: {1}", session.SessionId, e);
            }
            Tracer.TraceFormatInfo("Session {0} closed", session.SessionId);
        }
    }
}
