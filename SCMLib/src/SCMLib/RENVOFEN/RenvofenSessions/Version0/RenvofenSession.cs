/*
 * Records one collection run: the task settings, one ServerSession per server, the start and end
 * times, and common errors not tied to a single server. The class is marked serializable as a
 * whole. GetComputerList turns each server session into a computer entry whose status comes from
 * that server's errors after they are filtered by the task's profile name. GetCRSession builds on
 * that list, combining the per-computer statuses and the common errors into one change-reporter
 * session. Sessions sort by start time, and the IConverter members report no convertible types and
 * refuse to convert.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using SCMLib.TaskInfo.Version2;
using SCMLib.ServerSessions;
using SCMLib.ServerSessions.Version0;
using SCMLib.ConfigVersion;

namespace SCMLib.RENVOFEN.RenvofenSessions.Version0
{
    [Serializable]
    public class RenvofenSession : IComparable<RenvofenSession>, IConverter
    {
        SCMLib.TaskInfo.Version2.CTaskInfo taskInfo;
        List<ServerSession> serverSessions = new List<ServerSession>();
        /// <summary>
        /// Both times default to the moment of construction in UTC, so an unset EndTime equals
        /// StartTime.
        /// </summary>
        DateTime startTime = DateTime.UtcNow;
        DateTime endTime = DateTime.UtcNow;
        List<Error> commonErrors = new List<Error>();

        public RenvofenSession() { }

        public List<ServerSession> ServerSessions
        {
            get { return serverSessions; }
            set { serverSessions = value; }
        }

        public DateTime StartTime
        {
            get { return startTime; }
            set { startTime = value; }
        }

        public DateTime EndTime
        {
            get { return endTime; }
            set { endTime = value; }
        }

        /// <summary>
        /// Derived from StartTime on each read, so changing StartTime changes the file name.
        /// </summary>
        public string FileName
        {
            get { return SCSnapFunctions.GetSnapshotFileNameWoExt(startTime) + Globals.SessionFileExtension; }
        }

        /// <summary>
        /// Orders by start time only; a null argument throws because its field is read.
        /// </summary>
        public int CompareTo(RenvofenSession other)
        {
            return startTime.CompareTo(other.startTime);
        }

        public SCMLib.TaskInfo.Version2.CTaskInfo TaskInfo
        {
            get { return taskInfo; }
            set { taskInfo = value; }
        }

        public List<Error> CommonErrors
        {
            get { return commonErrors; }
            set { commonErrors = value; }
        }


        /// <summary>
        /// Reads TaskInfo's profile name, so TaskInfo must be set first or a NullReferenceException
        /// follows.
        /// </summary>
        public ICollection<Error> FilterCommonErrors()
        {
            return Error.FilterErrors(CommonErrors, taskInfo.UnescapedProfileName);
        }

        /// <summary>
        /// Each error is written without its location and ends with a newline; an empty collection
        /// yields an empty string.
        /// </summary>
        public string GetCommonErrorText(ICollection<Error> errList)
        {
            string text = string.Empty;
            foreach (Error e in errList)
            {
                text = text + e.ToStringWoLocation() + Environment.NewLine;
            }
            return text;
        }

        /// <summary>
        /// Returns the first session whose server name matches, ignoring case, or null when none
        /// matches.
        /// </summary>
        public ServerSession FindServerSessionByServer(string serverName)
        {
            foreach (ServerSession ss in serverSessions)
            {
                if (string.Equals(ss.ServerName, serverName, StringComparison.OrdinalIgnoreCase))
                {

                    return ss;
                }
            }
            return null;
        }

        /// <summary>
        /// Status precedence per server: any error of Error severity gives Failure, otherwise any
        /// Warning gives Warning, otherwise Success. Each server's errors are filtered again for
        /// every count.
        /// </summary>
        public SCMLib.RENVOFEN.ComputerListImpl GetComputerList()
        {
            SCMLib.RENVOFEN.ComputerListImpl cl = new SCMLib.RENVOFEN.ComputerListImpl();
            foreach (ServerSession ss in serverSessions)
            {
                sessioninterfaces.IComputer computer = new SCMLib.RENVOFEN.ComputerListImpl.Computer();
                computer.Name = ss.ServerName;
                computer.Description = Properties.Resources.DESCRIPTION_NCRM;
                computer.ErrorText = ss.GetSessionErrorText(ss.FilterErrors(taskInfo.UnescapedProfileName));
                computer.PathDump = ss.FileName;
                int numErrors = Error.GetErrorsWithSeverity(ss.FilterErrors(taskInfo.UnescapedProfileName), SeverityLevel.Error).Count;
                int numWarnings = Error.GetErrorsWithSeverity(ss.FilterErrors(taskInfo.UnescapedProfileName), SeverityLevel.Warning).Count;
                if (numErrors > 0)
                {
                    computer.Status = sessioninterfaces.SessionStatus.Failure;
                }
                else if (numWarnings > 0)
                {
                    computer.Status = sessioninterfaces.SessionStatus.Warning;
                }
                else
                {
                    computer.Status = sessioninterfaces.SessionStatus.Success;
                }
                cl.ComputerList.Add(computer);
            }
            return cl;
        }

        /// <summary>
        /// Same list as the parameterless overload, plus the managed-object data directory resolved
        /// from the repository path, name and edition.
        /// </summary>
        public SCMLib.RENVOFEN.ComputerListImpl GetComputerList(string repositoryPath, string managedObjectName, EditionType edition)
        {
            SCMLib.RENVOFEN.ComputerListImpl cl = GetComputerList();
            cl.PathManagedObject = SCSnapFunctions.GetManagedObjectDataDir(
                repositoryPath,
                managedObjectName,
                edition);
            return cl;
        }

        public CRSession GetCRSession()
        {
            CRSession crs = new CRSession();
            crs.DateTimeGenerated = this.StartTime;
            crs.Provider = sessioninterfaces.eSessionProvider.SCM;
            crs.Description = Properties.Resources.DESCRIPTION_NCRM;
            // The name shows the start time converted to local time, while DateTimeGenerated keeps
            // the stored value.
            crs.Name = String.Format(Properties.Resources.FileNameDateAtDate, crs.DateTimeGenerated.ToLocalTime().ToLongDateString(), crs.DateTimeGenerated.ToLocalTime().ToLongTimeString());

            SCMLib.RENVOFEN.ComputerListImpl cl = this.GetComputerList();
            crs.ProviderInnerObject = cl;
            if (cl.ComputerList.Count > 0)
            {
                // Unknown counts as failure. For example, two Success computers and one Failure
                // computer match neither all-success nor all-failure, so the session becomes
                // Warning.
                int IsSuccessCount = 0, IsWarningCount = 0, IsFailureCount = 0;
                foreach (sessioninterfaces.IComputer comp in cl.ComputerList)
                {
                    if (comp.Status == sessioninterfaces.SessionStatus.Success)
                        IsSuccessCount++;
                    else if (comp.Status == sessioninterfaces.SessionStatus.Warning)
                        IsWarningCount++;
                    else if (comp.Status == sessioninterfaces.SessionStatus.Failure || comp.Status == sessioninterfaces.SessionStatus.Unknown)
                        IsFailureCount++;
                }

                if (IsSuccessCount == cl.ComputerList.Count)
                {
                    crs.Status = sessioninterfaces.SessionStatus.Success;
                }
                else if (IsFailureCount == cl.ComputerList.Count)
                {
                    crs.Status = sessioninterfaces.SessionStatus.Failure;
                }
                else
                {
                    crs.Status = sessioninterfaces.SessionStatus.Warning;
                }

                // Any non-success result gets a generic message pointing to the latest session.
                if (crs.Status != sessioninterfaces.SessionStatus.Success)
                {
                    crs.ErrorText = Properties.Resources.OneOrMoreErrorsOccurredOnDataCollectionCheckTheMostRecentSessionForDetails;
                }
            }
            else
            {
                // With no servers the session fails with a message that no suitable object was
                // found.
                crs.Status = sessioninterfaces.SessionStatus.Failure;
                crs.ErrorText = Properties.Resources.STR_ERROR_NO_SUITABLE_OBJ_IN_MO;
            }

            // Common errors override both status and text, even when every computer succeeded; the
            // error filter runs twice here.
            if (FilterCommonErrors().Count > 0)
            {
                crs.ErrorText = GetCommonErrorText(FilterCommonErrors());
                crs.Status = sessioninterfaces.SessionStatus.Failure;
            }

            return crs;
        }



        /// <summary>
        /// Returns no source types, and ConvertFrom always throws NotSupportedException.
        /// </summary>
        public ICollection<Type> CanConvertFrom()
        {
            return new List<Type>();
        }

        public object ConvertFrom(object config)
        {
            throw new NotSupportedException();
        }
    }
}
