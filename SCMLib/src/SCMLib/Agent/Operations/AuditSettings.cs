/*
 * Configures the audit policy and the event-log settings of the agent's computer on a worker
 * thread, through the same autoconfiguration the product runs without an agent. The problems it
 * meets go into the task's server session as errors, and that session is the result; the
 * operation fails only when the worker cannot run.
 */
using System;
using System.Collections.Generic;
using SCMLib.AuditConfigurator;
using SCMLib.Impl;
using SCMLib.ServerSessions;

namespace SCMLib.Agent.Operations
{
    public class AuditSettings : LongOperation<AuditSettingsTask, ServerSessions.Version0.ServerSession>
    {
        /// <summary>
        /// Assigned only in PerformInternal, so Abort and GetOperationStatus need Perform to have
        /// run first.
        /// </summary>
        private AuditWorker wt;

        public AuditSettings(Guid sessionId)
            : base(sessionId)
        {
        }

        protected override void PerformInternal(AuditSettingsTask param)
        {
            // The worker reads the task through parent.Param on its own thread, so the task is
            // stored before the thread is started.
            this.param = param;
            wt = new AuditWorker(this);
            // Returns at once; MessageHandler.Handle then replies with the operation id, and the
            // client polls the status until it is Finished.
            wt.Start();
        }

        public override void Abort()
        {
            wt.Abort();
        }

        public override OperationStatusType GetOperationStatus()
        {
            // A worker not yet started still counts as Running, so a poll made just after Start
            // cannot see Finished and read an unfilled result.
            if (wt.IsUnstarted || wt.IsAlive)
                return OperationStatusType.Running;
            return OperationStatusType.Finished;
        }

        public override ReturnedValueType GetReturnedValueType()
        {
            return ReturnedValueType.XmlSerializable;
        }

        protected override OperationResult<ServerSessions.Version0.ServerSession> GetOperationResultInternal()
        {
            // Callers must see Finished from GetOperationStatus before asking for the result.
            if (GetOperationStatus() != OperationStatusType.Finished)
                throw new InvalidOperationException(Localization.Messages.EventCollectionIsNotFinished);
            return wt.GetResult();
        }

        private sealed class AuditWorker : ThreadWrapper
        {
            private OperationResult<ServerSessions.Version0.ServerSession> result;
            private AuditSettings parent;

            public AuditWorker(AuditSettings parent)
            {
                this.parent = parent;
                // The result carries the operation id from the start; its status and value are set
                // only when ThreadImpl ends.
                this.result = new OperationResult<ServerSessions.Version0.ServerSession>(parent.OperationId);
            }

            public OperationResult<ServerSessions.Version0.ServerSession> GetResult()
            {
                return result;
            }

            protected override void ThreadImpl()
            {
                try
                {
                    AuditSettingsTask task = parent.Param;
                    ServerSessions.Version0.ServerSession session = task.CurrentSession;
                    List<Error> errors = new List<Error>();
                    // The computer named by the session's ServerName is configured from the task's
                    // audit category map and log list.
                    AuditPolicyAutoConfigurator configurator = new AuditPolicyAutoConfigurator(session.ServerName, task.AuditSettings.Map, task.Logs);
                    configurator.DoAutoConfiguration(task.DcMode, task.UseGranularPolicies, errors);
                    // Configuration problems do not fail the operation: they are appended to the
                    // session's errors, and the session is still returned with Success.
                    foreach (Error error in errors)
                        session.Errors.Add(error);
                    Tracer.TraceErrors(errors);

                    result.ResultStatus = ResultType.Success;
                    result.ReturnedValueInternal = session;
                }
                catch (Exception e)
                {
                    // Only an exception escaping the work makes a Failure, for example a task
                    // whose CurrentSession is null; its text goes back to the client.
                    result.ResultStatus = ResultType.Failure;
                    result.ResultExceptionString = e.ToString();
                }
            }
        }
    }
}
