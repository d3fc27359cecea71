namespace SCMLib.Agent
{

	using System;
	using System.Collections.Generic;
    using System.Diagnostics;
	using System.IO;

	public class AgentSession : Session
	{
		protected int maxDuration = 86400;	// seconds
		protected DateTime lastMessageTime;
		private List<Guid> operations = new List<Guid>();

		public AgentSession(Guid sessionId)
		{
			this.sessionId = sessionId;
		}

		public int MaxDuration
		{
			get { return maxDuration; }
			set { maxDuration = value; }
		}

		public int Overrunning
		{
            get
            {
                TimeSpan ts = DateTime.UtcNow - lastMessageTime;
                return (int)ts.TotalSeconds - maxDuration;
            }
		}

		public List<Guid> Operations
		{
			get { return operations; }
		}


		public override Guid Open()
		{
            if (isClosed)
            {
                throw new InvalidOperationException("Session is closed, so can not be opened");
            }

			if (isOpened)
			{
				throw new InvalidOperationException("Session is already opened");
			}

			if (!System.IO.Directory.Exists(configurator.AgentLocalMessagesDirectory))
			{
				throw new Exception("Agent local messages directory is not found on ");
			}
			else
			{
				if (!System.IO.Directory.Exists(GetLocalSessionPath()))
				{
					throw new Exception("The session has already been closed by another process");
				}

				isOpened = true;
                creationTime = DateTime.UtcNow;
                lastMessageTime = creationTime;
				return sessionId;
			}
		}

		public override void Close()
		{
			// there is no need to delete the session directory since after all commands have been executed (i.e. after the session
			// closes) there no new commands will come
			if (!IsOpened || isClosed)
			{
				return;
			}

			isOpened = false;
			isClosed = true;
		}

		protected override void WriteMessage(AgentMessage fsam)
		{
			if (!isOpened)
			{
				throw new InvalidOperationException("Should open session object in order to write messages");
			}

			String packetFile = string.Format(AgentMessage.AgentMessageFile, string.Format(@"{0:X8}", messageCounter));
			String packetName = Funcs.Combine(GetLocalSessionPath(), packetFile);
			String tempPacketName = Funcs.Combine(GetLocalSessionPath(), "temp__" + packetFile);

			if (System.IO.File.Exists(packetName))
			{
				throw new Exception(packetName + " should not be present in session dir");
			}

			Funcs.SaveToXml(fsam, serializer, tempPacketName);
			System.IO.File.Move(tempPacketName, packetName);
		}

		protected override AgentMessage ReadMessage()
		{
			AgentMessage m = null;

			if (!isOpened)
			{
				throw new InvalidOperationException("Should open session object in order to read messages");
			}

			String packetName = Funcs.Combine(GetLocalSessionPath(), string.Format(AgentMessage.ClientMessageFile, string.Format(@"{0:X8}", messageCounter + 1)));
			if (System.IO.File.Exists(packetName))
			{
				try
				{
                    m = Funcs.LoadFromXml<AgentMessage>(packetName, serializer, true);
                    if (m != null)
                    {
                        messageCounter++;   // do not increment on exception
                        // we do not want to read the same message twice, so try to remove it after successful retriving
                        try
                        {
                            File.Delete(packetName);
                        }
                        catch (Exception ex)
                        {
                            Trace.TraceInformation("Had exception while trying to delete message from session: " + packetName + "; " + ex.ToString());
                        }
                    }
				}
				catch
				{
					throw;
				}

			}
			return m;
		}

		/// <summary>
		/// The next client message when it has arrived, else null; does not wait.
		/// </summary>
		internal AgentMessage TryReadMessage()
		{
			return ReadMessage();
		}

		internal virtual String GetLocalSessionPath()
		{
			return Funcs.Combine(configurator.AgentLocalMessagesDirectory, sessionId.ToString());
		}

        /// <summary>
        /// Copies data to the data directory of the operation in the session directory
        /// </summary>
        /// <param name="operationId"></param>
        /// <param name="sharePathOnServer">share consists of NetBIOS name or DNS name</param>
        /// <param name="relativeDataPaths">list of relative paths of files and directories that should be copied to data directory
        /// of concrete operation </param>
        internal void StoreOperationData(Guid operationId, String sharePathOnServer, ICollection<String> relativeDataPaths)
        {
            String storePath = Funcs.Combine(GetLocalSessionPath(), operationId.ToString());
            if (!Directory.Exists(storePath))
            {
                Funcs.CreateDirectory(storePath);
            }

            FileAttributes attr;

            foreach (String relativeDataPath in relativeDataPaths)
            {
                EnsureRelativeDataPath(relativeDataPath);
                String currentFrom = Funcs.Combine(sharePathOnServer, relativeDataPath);
                String currentTo = Directory.GetParent(Funcs.Combine(storePath, relativeDataPath)).FullName;
                Directory.CreateDirectory(currentTo);
                attr = File.GetAttributes(currentFrom);

                if (Funcs.HasAnyOfFlags(attr, FileAttributes.Directory))
                {
                    SCMLib.Funcs.CopyDirectory(currentFrom, currentTo);	// we get a directory, so we need to create a folder of the same name locally
                }
                else
                {
                    SCMLib.Agent.FileHelper.FileCopy(currentFrom, Funcs.Combine(currentTo, (new FileInfo(currentFrom)).Name), true);
                }
            }
        }

        private static void EnsureRelativeDataPath(String relativeDataPath)
        {
            if (String.IsNullOrEmpty(relativeDataPath) || Path.IsPathRooted(relativeDataPath))
            {
                throw new ArgumentException("Data path must be relative: " + relativeDataPath);
            }
            foreach (String part in relativeDataPath.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar))
            {
                if (part.Trim() == "..")
                {
                    throw new ArgumentException("Data path must not leave its root directory: " + relativeDataPath);
                }
            }
        }

        /// <summary>
        /// Copies the data directory of the specified operation to the target directory, if it exists
        /// </summary>
        /// <param name="operationId">operation whose data directory is copied</param>
        /// <param name="targetDir">directory to copy the data to</param>
        /// <returns>true if the data directory existed and was copied</returns>
        internal bool TryCopyOperationResult(Guid operationId, String targetDir)
        {
            String storePath = Funcs.Combine(GetLocalSessionPath(), operationId.ToString());
            if (Directory.Exists(storePath))
            {
                Funcs.CopyDirectoryContent(storePath, targetDir);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Operation data is stored in the sesssion dir under the operation id. After operation has finished the operation data should
        /// be deleted (e.g. after operation results are gathered)
        /// </summary>
        /// <param name="operationId"></param>
        public void DeleteOperationResult(Guid operationId)
        {
            string rootResultDir = Funcs.Combine(GetLocalSessionPath(), operationId.ToString());
            if (Directory.Exists(rootResultDir))
            {
                Directory.Delete(rootResultDir, true);
            }
        }
	}
}
