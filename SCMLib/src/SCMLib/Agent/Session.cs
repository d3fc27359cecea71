/*
 * Abstract base for an agent message channel. Subclasses supply Open, Close, ReadMessage and
 * WriteMessage, and this class adds polling receive with a timeout and a disposal path that closes
 * the session. All sessions share one XmlSerializer for AgentMessage.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Serialization;
using SCMLib.Impl;

namespace SCMLib.Agent
{
	public abstract class Session : IDisposable
	{
		#region Member data
		protected bool isOpened = false;
		protected bool isClosed = false;

		protected Guid sessionId;
		protected DateTime creationTime;
		protected static XmlSerializer serializer = new XmlSerializer(typeof(AgentMessage));

		protected int messageCounter = -1;
		protected AgentConfigurator configurator = AgentConfigurator.GetInstance();
		#endregion

		#region Public members
		
		// Properties
		public Guid SessionId
		{
			get
			{
				return sessionId;
			}
		}

		public bool IsOpened
		{
			get
			{
				return isOpened;
			}
		}
		
		public DateTime CreationTime
		{
			get
			{
				return creationTime;
			}
		}

		// Methods
		public abstract void Close();
		public abstract Guid Open();

		/// <summary>
		/// Polls ReadMessage about once a second, treating null as nothing yet, until timeOut
		/// seconds pass. With a timeout of 3 it reads roughly four times before throwing
		/// TimeoutException; a timeout of 0 still reads once.
		/// </summary>
		public virtual AgentMessage ReceiveMessage(uint timeOut)
		{
			AgentMessage msg = null;
			DateTime now = DateTime.UtcNow;
			
			do
			{
				msg = ReadMessage();
				if (msg != null)
				{
					return msg;
				}
				Thread.Sleep(1000);
			}
			while (DateTime.UtcNow <= now.AddSeconds(timeOut));
			
			throw new TimeoutException();
		}

		public virtual void SendMessage(AgentMessage fsam)
		{
			WriteMessage(fsam);
		}
		#endregion

		#region Private methods
		protected abstract void WriteMessage(AgentMessage fsam);
		protected abstract AgentMessage ReadMessage();
		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		/// <summary>
		/// Close runs from both Dispose and the finalizer, and any exception it throws is
		/// swallowed, so disposal never fails.
		/// </summary>
		protected void Dispose(bool dispose)
		{
			try
			{
				Close();
			}
			catch { }
		}

		~Session()
		{
			Dispose(false);
		}
		#endregion
	}
}
