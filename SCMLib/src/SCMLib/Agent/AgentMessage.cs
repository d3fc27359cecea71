/*
 * Carries one command exchange between client and agent: a command type name, the session id, an
 * arbitrary payload object and a command status. The payload is kept out of XML serialization and
 * travels instead as bytes through BinaryPayload, which serializes it on each read and replaces it
 * on each write.
 */
using System;
using System.Xml.Serialization;
using SCMLib.Agent.Operations;
using SCMLib.Impl;

namespace SCMLib.Agent
{
    [Serializable]
    public class AgentMessage
    {
        public const string ClientMessageFile = "client{0}.xml";
        public const string AgentMessageFile = "agent{0}.xml";

        public AgentMessage()
        {
        }

        public AgentMessage(Guid sessionId)
        {
            this.sessionId = sessionId;
        }

        /// <summary>
        /// Copies construct.
        /// </summary>
        public AgentMessage(AgentMessage fsam)
        {
            // A null source leaves every field at its default: empty session id and null type,
            // payload and status.
            if (null!=fsam)
            {
                this.CommandType = fsam.CommandType;
                this.SessionId = fsam.SessionId;
                this.Payload = SCMLib.Funcs.DeepCopy(fsam.Payload);
                if (fsam.CommandStatus!=null)
                {
                    this.CommandStatus = fsam.CommandStatus.Clone();
                }
            }
        }

        public string CommandType
        {
            get { return commandType; }
            set { commandType = value; }
        }

        public Guid SessionId
        {
            get { return sessionId; }
            set { sessionId = value; }
        }

        public byte[] BinaryPayload
        {
            get { return Funcs.BinarySerialize(payload); }
            set { payload = Funcs.BinaryDeserialize(value); }
        }

        [XmlIgnore]
        public object Payload
        {
            get { return payload; }
            set { payload = value;}
        }

        /// <summary>
        /// Plain cast: a payload of another type throws InvalidCastException, and a null payload
        /// with a value-type T throws NullReferenceException.
        /// </summary>
        public T GetPayload<T>()
        {
            return (T)payload;
        }

        public CommandStatus CommandStatus
        {
            get { return commandStatus; }
            set { commandStatus = value;}
        }

        private string commandType;
        private object payload;
        private CommandStatus commandStatus;
        /// <summary>
        /// Stays Guid.Empty unless set by the Guid constructor, the copy constructor or SessionId.
        /// </summary>
        private Guid sessionId = Guid.Empty;
    }
}
