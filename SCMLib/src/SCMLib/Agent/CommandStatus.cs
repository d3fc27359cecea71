/*
 * Serializable result of a command: a result type that starts as Failure until it is set, plus an
 * optional exception text, with Clone returning a copy made by Funcs.DeepCopy.
 */
using System;

namespace SCMLib.Agent
{
    [Serializable]
    public class CommandStatus
    {
        private ResultType result = ResultType.Failure;
        private String resultException;

        public CommandStatus() { }

        public CommandStatus(ResultType result, String resultException)
        {
            this.result = result;
            this.resultException = resultException;
        }

        public ResultType Result
        {
            get { return result; }
            set { result = value; }
        }

        public String ResultExceptionString
        {
            get { return resultException; }
            set { resultException = value; }
        }

        public CommandStatus Clone()
        {
            return SCMLib.Funcs.DeepCopy<CommandStatus>(this);
        }
    }
}
