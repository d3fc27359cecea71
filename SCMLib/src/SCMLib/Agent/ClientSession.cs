/*
 * Client side of a file-based message exchange with a remote agent: Open makes a new session
 * directory under the server's remote messages directory, and each message is one XML file in it.
 * WriteMessage names its file from messageCounter + 1 and then advances the counter; ReadMessage
 * looks for the agent's file under the advanced counter and does not advance it, so each request
 * and its reply share one number. PushData and TakeOperationResult move operation data in and out
 * of per-operation subdirectories of the same session directory, and Close sends a closing message
 * before marking the session closed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.DirectoryServices.ActiveDirectory;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using EllaVanService;

namespace SCMLib.Agent
{
	public class ClientSession : Session
	{
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool FlushFileBuffers(SafeFileHandle hFile);
        
        /// <summary>
        /// Server name passed to the configurator to locate that server's remote messages
        /// directory.
        /// </summary>
        protected String serverName;

        public String ServerName
        {
            get { return serverName; }
        }

        public ClientSession(String server)
        {
            this.serverName = server;
        }

        /// <summary>
        /// Each successful Open gets a fresh session id, and the session directory is created only
        /// if the remote messages directory already exists.
        /// </summary>
        public override Guid Open()
        {
            if (isOpened)
            {
                throw new Exception("Session is already opened");
            }
            if (Directory.Exists(configurator.GetAgentRemoteMessagesDirectory(serverName)))
            {
                sessionId = Guid.NewGuid();
                Directory.CreateDirectory(GetRemoteSessionPath(serverName));
                isOpened = true;
                return sessionId;
            }
            else
            {
                throw new Exception("Remote agent messages directory is not found on ");
            }
        }

        protected override void WriteMessage(AgentMessage fsam)
        {
            if (!isOpened)
            {
                throw new InvalidOperationException("Should open session object in order to read messages");
            }

            // With messageCounter at 0x1A, the client file name uses 0000001B and the counter
            // becomes 0x1B after the move.
            String packetFile = string.Format(AgentMessage.ClientMessageFile, string.Format(@"{0:X8}", messageCounter + 1));
            String packetName = Funcs.Combine(GetRemoteSessionPath(serverName), packetFile);
            String tempPacketName = Funcs.Combine(GetRemoteSessionPath(serverName), "temp__" + packetFile);

            // An existing file with this name means the numbering is out of step, so writing stops
            // here.
            if (System.IO.File.Exists(packetName))
            {
                throw new Exception(packetName + " should not be presented in session dir");
            }

            // The XML is written under a temp__ name and then renamed, so a reader polling for the
            // final name only sees a complete file.
            Funcs.SaveToXml(fsam, serializer, tempPacketName);

            File.Move(tempPacketName, packetName);

            messageCounter++;
        }

        /// <summary>
        /// Opens an existing file and forces its buffers to disk through kernel32, turning a failed
        /// flush into a Win32Exception with the last error code.
        /// </summary>
        private void MyFlushFileBuffers(String path)
        {
            using (FileStream fs = File.Open(path, FileMode.Open))
            {
                if (!FlushFileBuffers(fs.SafeFileHandle))
                    throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }

        /// <summary>
        /// Does not wait: returns null when the agent's file for the current counter is absent.
        /// </summary>
        protected override AgentMessage ReadMessage()
        {
            AgentMessage m = null;

            if (!isOpened)
            {
                throw new InvalidOperationException("Should open session object in order to read messages");
            }

            // The agent's reply carries the same number as the last client message, because
            // WriteMessage has already advanced the counter.
            String packetName = Funcs.Combine(GetRemoteSessionPath(serverName), string.Format(AgentMessage.AgentMessageFile, string.Format(@"{0:X8}", messageCounter)));

            if (File.Exists(packetName))
            {
                try
                {
                    m = Funcs.LoadFromXml<AgentMessage>(packetName, serializer, true);
                    // Deleting the file matters here because the counter stays the same, so the
                    // next poll would otherwise load this reply again; a failed delete is only
                    // traced.
                    if (m != null)
                    {
                        // we do not want to read the same message twice, so try to remove it after successful retriving
                        try
                        {
                            File.Delete(packetName);
                        }
                        catch (Exception ex)
                        {
                            Tracer.TraceFormatInfo("Had exception while trying to delete message from session: {0}; {1}", packetName, ex);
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
		/// Does nothing unless the session is open and not yet closed.
		/// </summary>
		public override void Close()
		{
			if (!IsOpened || isClosed)
			{
				return;
			}

			try
			{

				// The command type is the full name of the ClosingSession operation type; any
				// failure while sending is ignored and the finally block still marks the session
				// closed.
				AgentMessage fsam = new AgentMessage(sessionId);
				// well, we do not care even if we couldn't send the closing message
				fsam.CommandType = typeof(SCMLib.Agent.Operations.ClosingSession).FullName;
				SendMessage(fsam);
			}
			catch (Exception)
			{
			}
			finally
			{
				// we should close anyway
				isOpened = false;
				isClosed = true;
			}
		}

		protected virtual String GetRemoteSessionPath(String serverName)
		{
			return Funcs.Combine(configurator.GetAgentRemoteMessagesDirectory(serverName), sessionId.ToString());
		}

        /// <summary>
        /// Remote result directory of the operation is copied to specified directory. Then result directory can be
        /// deleted on the remote machine.
        /// </summary>
        /// <param name="operationId"></param>
        /// <param name="directoryToPutResult"></param>
        public void TakeOperationResult(Guid operationId, String directoryToPutResult)
        {
            // Results are expected in a subdirectory named after the operation id; its content is
            // copied and then deleted recursively from the remote session.
            String rootResultDir = Funcs.Combine(GetRemoteSessionPath(serverName), operationId.ToString());

            if (!Directory.Exists(directoryToPutResult))
            {
                Funcs.CreateDirectory(directoryToPutResult);
            }
            Funcs.CopyDirectoryContent(rootResultDir, directoryToPutResult);
            Directory.Delete(rootResultDir, true);
        }

        /// <summary>
        /// This function push data to data directory of the specified operation
        /// </summary>
        /// <param name="operationId">operation for which data directory creation is required</param>
        /// <param name="filesDir">Source files directory. It is the root directory for all relative paths.</param>
        /// <param name="relativeDataPaths">list of relative paths of files and directories that should be copied to data directory
        /// of concrete operation </param>
        public void PushData(Guid operationId, String filesDir, ICollection<String> relativeDataPaths)
        {
            // Data is first assembled in a directory with a random name and then moved to the
            // operation-id directory, so that directory appears only once every path has been
            // copied.
            String tempStorePath = Funcs.Combine(GetRemoteSessionPath(serverName), Guid.NewGuid().ToString());
            String storePath = Funcs.Combine(GetRemoteSessionPath(serverName), operationId.ToString());
            if (Directory.Exists(tempStorePath))
            {
                throw new Exception(String.Format("Directory must not exist: {0}", tempStorePath));
            }
            // Each operation can receive data only once while its directory exists in the session.
            if (Directory.Exists(storePath))
            {
                throw new Exception(String.Format("Directory must not exist: {0}", storePath));
            }
            Funcs.CreateDirectory(tempStorePath);

            FileAttributes attr;

            foreach (String rPath in relativeDataPaths)
            {
                String currentFrom = Funcs.Combine(filesDir, rPath);
                // Only the parent directories of the relative path are created here; for a path
                // like bin\app.dll the file is copied into the bin folder under its own name and
                // overwrites any file already there.
                String currentTo = Directory.GetParent(Funcs.Combine(tempStorePath, rPath)).FullName;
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

            Directory.Move(tempStorePath, storePath);
        }
    }
}
