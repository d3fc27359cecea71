/*
 * Sets the agent's trace level: the new level goes into the agent configuration, which saves it
 * beside the agent's data, and into the tracer at once.
 */
using System;

namespace SCMLib.Agent.Operations
{
    public class ChangingTraceLevel : QuickOperation<UInt32, NotRequired>
    {
        public ChangingTraceLevel(Guid sessionId)
            : base(sessionId)
        {
        }

        protected override OperationResult<NotRequired> GetOperationResultInternal()
        {
            return operationResult;
        }

        protected override void PerformInternal(UInt32 param)
        {
            AgentConfigurator configurator = AgentConfigurator.GetInstance();
            AgentConfig config = configurator.CurrentAgentConfig ?? configurator.GetDefaultAgentConfig();
            config.TraceLevel = param;
            configurator.CurrentAgentConfig = config;
            Tracer.Init(param, Tracer.AccessErrorLimit);
            operationResult.ResultStatus = ResultType.Success;
        }
    }
}
