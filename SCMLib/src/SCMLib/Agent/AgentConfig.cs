/*
 * Holds the agent's trace level as a serializable settings object, and Clone returns a separate
 * copy made through Funcs.DeepCopy.
 */
using System;

namespace SCMLib.Agent
{
    [Serializable()]
    public class AgentConfig 
    {
        uint traceLevel;

        public uint TraceLevel
        {
            get
            {
                return traceLevel;
            }
            set
            {
                traceLevel = value;
            }
        }

        public AgentConfig Clone()
        {
            return Funcs.DeepCopy(this);
        }

    }
}
