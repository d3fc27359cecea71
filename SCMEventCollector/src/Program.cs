/*
 * Runs as a command-line tool in one of two modes, chosen by the first argument. "-share" packs
 * one file into an archive through FilePacker. "-regular" loads an XML task profile and has
 * LogCollector collect the Security and System event logs of every listed server, one thread per
 * server. For each log, LogCollector finds the last stored position in a repository, builds a task
 * configuration, runs a collect session and appends any warning or error text to a timestamped
 * file in that server's folder. The exit code is 0 on success, 1 for bad arguments, 20 for a
 * failed pack, 30 for a failed collection and -10 for an unhandled exception.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using CollectEngineLib;
using EventCollectorLib;
using EllaVanLib;
using RepositoryLib;
using SCMLib;
using TaskConfigClass = EventCollectorLib.TaskConfigClass;

/// <summary>
/// Wraps one pack call and turns any exception into a traced error and a false result.
/// </summary>
sealed class FilePacker
{
    private string _drsFilePath = string.Empty;
    private string _zipFilePath = string.Empty;
    /// <summary>
    /// The archive path comes first here, but PackFile below takes the source file first and the
    /// archive second.
    /// </summary>
    public FilePacker(string strZipFilePath, string strDrsFilePath)
    {
        _drsFilePath = strDrsFilePath;
        _zipFilePath = strZipFilePath;
    }
    public bool Pack()
    {
        try
        {
            IFileCompress zip = new FileCompressClass();
            zip.PackFile(_drsFilePath, _zipFilePath);
            return true;
        }
        catch (Exception exp)
        {
            Trace.TraceError("Error during ShareFileZip execution: " + exp.ToString());
        }
        
        return false;
    }
}

/// <summary>
/// Reads strings from the SCMEventCollector.Resources table in this assembly; each getter reads one
/// named entry.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
sealed class LocalizedStrings
{
    private static global::System.Resources.ResourceManager resourceMan;

    private static global::System.Globalization.CultureInfo resourceCulture;

    internal LocalizedStrings()
    {
    }

    /// <summary>
    ///   Returns the cached ResourceManager instance used by this class.
    /// </summary>
    internal static global::System.Resources.ResourceManager GetResourceManager()
    {
        // Creates the ResourceManager on first use and reuses it afterwards.
        if (object.ReferenceEquals(resourceMan, null))
        {
            global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SCMEventCollector.Resources", typeof(LocalizedStrings).Assembly);
            resourceMan = temp;
        }
        return resourceMan;
    }

    /// <summary>
    ///   Returns the culture used for all resource lookups of this class.
    /// </summary>
    internal static global::System.Globalization.CultureInfo GetCulture()
    {
        // Stays null unless SetCulture is called, and a null culture makes GetString look up by
        // the thread's current UI culture.
        return resourceCulture;
    }

    /// <summary>
    ///   Overrides the current thread's CurrentUICulture property for all
    ///   resource lookups using this strongly typed resource class.
    /// </summary>
    internal static void SetCulture(global::System.Globalization.CultureInfo culture)
    {
        resourceCulture = culture;
    }

    /// <summary>
    /// Reads the entry EventLogFileExtansion; Collect appends it to the timestamp to build the
    /// warning file name.
    /// </summary>
    internal static string GetTimeStampSuffix()
    {
        return GetResourceManager().GetString("EventLogFileExtansion", resourceCulture);
    }

    /// <summary>
    /// Reads the entry SaveDate; CollectAll passes it as the filter for the System log collection.
    /// </summary>
    internal static string GetEventLogName()
    {
        return GetResourceManager().GetString("SaveDate", resourceCulture);
    }

    /// <summary>
    /// Reads the entry StatFormat, which CollectAll uses as a composite format string with three
    /// arguments.
    /// </summary>
    internal static string GetSummaryFormat()
    {
        return GetResourceManager().GetString("StatFormat", resourceCulture);
    }

    /// <summary>
    /// Used as the third format argument only when monitoring mode is on; otherwise an empty string
    /// takes its place.
    /// </summary>
    internal static string GetMinimizedNote()
    {
        return GetResourceManager().GetString("StatKeyMinNetTraffic", resourceCulture);
    }

    internal static string GetServerLabel()
    {
        return GetResourceManager().GetString("StatKeyMon", resourceCulture);
    }

    internal static string GetStatusLabel()
    {
        return GetResourceManager().GetString("StatKeyVal", resourceCulture);
    }
}


sealed class Program
{
    /// <summary>
    /// Passed as the session name to every ICollectSession.Run call.
    /// </summary>
    public static string SessionName = "EventCollector";

    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    static int Main(string[] args)
    {
        // Stays 0 when no arguments are given, so an empty command line exits as success without
        // doing anything.
        int retVal = 0;

        try
        {
            TraceHelper.InitTracing();

            string strNewLine = String.Empty;
            string strArgs = strNewLine;

            Trace.TraceInformation(strNewLine);
            Trace.TraceInformation(strNewLine);
            Trace.TraceInformation("--- NEW COLLECTING STARTS HERE ---");

            // enumerate parameters
            foreach (string strArg in args)
            {
                strArgs = strArgs + strArg + " ";
            }
            
            Trace.TraceInformation("received parameter list: " + strArgs.Trim());
            CEventLog.SetSourceId("EVENTCOLLECTOR");

            Trace.TraceInformation("Starting...");

            // perfom optimization for use of asynchronous I/O
            ThreadPool.SetMaxThreads(10, 10);
            // The maximum is set to 10 first, so this minimum of 5 does not exceed it; both return
            // values are ignored.
            ThreadPool.SetMinThreads(5, 5);
            
            if (args.Length > 0)
            {
                Trace.TraceInformation("Working mode = " + args[0]);
                if (args[0].Equals("-share", StringComparison.OrdinalIgnoreCase))
                {
                    // "-share" needs exactly two paths after it; any other count exits with 1.
                    if (args.Length == 3)
                    {
                        // Each "___" in an argument becomes a backslash, so "C:___out___a.zip"
                        // turns into "C:\out\a.zip".
                        FilePacker fZip = new FilePacker(args[1].Replace(@"___", @"\"), args[2].Replace(@"___", @"\"));
                        if (fZip.Pack())
                            retVal = 0;
                        else
                            retVal = 20; 
                    }
                    else retVal = 1;

                }
                else if (args[0].Equals("-regular", StringComparison.OrdinalIgnoreCase) && args.Length > 1)
                {
                    // The second argument is the profile name without extension; the constructor
                    // throws if the profile file is missing, and the outer catch turns that into
                    // -10.
                    LogCollector collector = new LogCollector(args[1]);
                    if (collector.CollectAll())
                    {
                        retVal = 0;
                    }
                    else
                    {
                        // CollectAll returns false only when something outside the per-server
                        // collection throws, because Collect catches its own failures.
                        retVal = 30;
                    }
                }
                else
                {
                    retVal = 1;
                }
            }
        }
        catch (Exception exp)
        {
            // The exception is traced as information, not as an error, before the code -10 is
            // returned.
            string strMsg = "Unhandled exception: " + exp.Message + "\r\n" + exp.StackTrace + "\r\n";
            Trace.TraceInformation(strMsg);
            retVal = -10;
        }

        return retVal;
    }

    public static void AppendLogLine(string strFilePath, string strLine)
    {
        try
        {
            // Appends to strFilePath with ".log" added, and follows each line with an empty line.
            StreamWriter w = new StreamWriter(strFilePath + ".log", true, Globals.EncodingDumpErrorFile);
            w.WriteLine(strLine);
            w.WriteLine(string.Empty);
            w.Flush();
            w.Close();
        }
        catch (Exception exp)
        {
            Trace.TraceInformation("Error while writing to the log file: " + exp.ToString());
        }
    }
}

/// <summary>
/// Carries one server's arguments into its collection thread. Each thread gets its own instance, so
/// ErrorOutput is not shared between threads.
/// </summary>
public sealed class ServerJob
{
    public string ServerName;
    /// <summary>
    /// Holds the formatted summary string that CollectServer uses as the filter for the Security
    /// log.
    /// </summary>
    public string Filter;
    /// <summary>
    /// Holds the SaveDate resource string that CollectServer uses as the filter for the System log.
    /// </summary>
    public string EventLogName;
    public string ErrorOutput;

    public ServerJob(string server, string dest, string eventLog, string warn)
    {
        this.ServerName = server;
        this.Filter = dest;
        this.EventLogName = eventLog;
        this.ErrorOutput = warn;
    }
}

public sealed class LogCollector
{
    /// <summary>
    /// ReadCollectMode chooses the mode. Agent and AgentLess differ only in the bUseAgents flag
    /// given to CreateSession, while NoAgent skips the collection.
    /// </summary>
    public enum CollectMode
    {
        Agent = 0,
        AgentLess = 1,
        NoAgent = 2
    }

    /// <summary>
    /// These values are passed as category and status to AddPolicyAuditEventTypeEx in
    /// AddMonitoringEvents.
    /// </summary>
    private const int AuditCategoryObjectAccess = 2;
    private const int AuditCategoryAccountManagement = 6;
    private const int AuditStatusSuccess = 1;

    private CTaskInfo m_taskInfo = null;
    
    /// <summary>
    /// The base folder from the profile; each server gets a subfolder under it named after the
    /// server.
    /// </summary>
    private string m_strOriginalLocalPath = null;
    private bool m_bMonMode = false;
    private bool m_bComMode = false;
    
    public LogCollector(string inputFilePath)
    {
        LoadTaskInfo(inputFilePath);
    }

    private void LoadTaskInfo(string inputFilePath)
    {
        string strFilePath = GetConfigPath(inputFilePath);
        if (File.Exists(strFilePath))
        {
            // The profile is deserialized from XML; a file that fails to parse throws out of the
            // constructor.
            m_taskInfo = XmlUtility.XmlStr2Obj<CTaskInfo>(XmlUtility.ReadFromFile(strFilePath));
        }
        else
        {
            throw new Exception("the input file " + strFilePath + " doesn't exist!");
        }
        // Stores the bare name from the command line, not the resolved .xml path.
        m_taskInfo.profileName = inputFilePath;
        m_strOriginalLocalPath = m_taskInfo.strLocalSavePath;
        
        CmdLineParser.ParseIPsAndFQND(m_taskInfo);
    }

    public bool CollectAll()
    {
        bool bRetVal = false;
        string strWarn = string.Empty;
        
        try
        {
            // Both mode flags are set before any thread starts, and the threads then read
            // m_bMonMode in AddMonitoringEvents.
            m_bComMode = m_taskInfo.IsCommonInfo();
            
            m_bMonMode = m_taskInfo.IsMonInfo(Mon_Info.err);
            
            string strSaveDate = string.Format(LocalizedStrings.GetSummaryFormat(), LocalizedStrings.GetServerLabel(), LocalizedStrings.GetStatusLabel(), (m_bMonMode ? LocalizedStrings.GetMinimizedNote() : string.Empty));
            
            string strStatFilePath = LocalizedStrings.GetEventLogName();

            List<Thread> threadList = new List<Thread>();

            // Starts one thread per server at once with no limit, so servers are collected in
            // parallel. An empty server list starts none and still returns true.
            foreach (string strServer in m_taskInfo.ServerList)
            {
                Thread thread = new Thread(new ParameterizedThreadStart(CollectServer));
                threadList.Add(thread);
                ServerJob thrdata = new ServerJob(strServer, strSaveDate, strStatFilePath, strWarn);
                thread.Start(thrdata);
            }

            // Waits for every server thread, so CollectAll returns only after all collections have
            // finished.
            foreach (Thread thrd in threadList)
            {
                thrd.Join();
            }

            bRetVal = true;
        }
        catch (Exception excp)
        {
            Trace.TraceError("Error in MainClass.Work(): " + excp.ToString());
        }

        return bRetVal;
    }
    
    public void CollectServer(object depObj)
    {            
        ServerJob thrdata = (ServerJob)depObj;
        Trace.TraceInformation("start collecting from {0}", thrdata.ServerName);
        // Security is collected first, with the extra monitoring audit events; System follows on
        // the same thread without them.
        this.Collect(thrdata.ServerName, thrdata.Filter, ref thrdata.ErrorOutput, "Security", true);
        this.Collect(thrdata.ServerName, thrdata.EventLogName, ref thrdata.ErrorOutput, "System", false);
        Trace.TraceInformation("status code is 0", thrdata.ServerName);
    }
    
    private void Collect(string strServer, string strFilter, ref string strCalculatedWarn, string strEventLog, bool bCustomer)
    {
        string strWarn = string.Empty;
        string strWarnPath = string.Empty;
        string strTimeDir = string.Empty;
        // Gives the per-server folder with a trailing backslash; the warning file sits directly in
        // it.
        string strTempDest = this.m_strOriginalLocalPath + @"\" + strServer + @"\";
        DateTime dtNow = DateTime.Now.ToUniversalTime();
        // The UTC time is taken once per call, so the Security and System passes each compute
        // their own file name.
        strTimeDir = FormatTimestamp(dtNow) + LocalizedStrings.GetTimeStampSuffix();
        strWarnPath = strTempDest + strTimeDir;
        try 
        {
            if (!Directory.Exists(strTempDest))
            {
                DirectoryInfo dirInfo = Directory.CreateDirectory(strTempDest);
            }

            UInt32 ulOffset = 0;
            // These are the starting values sent when the repository lookup leaves them unchanged:
            // offset 0 and record number UInt32.MaxValue.
            UInt32 ulRecordNo = UInt32.MaxValue;

            // In this mode the stored position is read from shares on the server itself:
            // EventLogRepository if it exists, then TnSRepository if the offset is still 0.
            // Otherwise it is read from the local folder.
            if (m_taskInfo.bMinimizeNetworkTraffic)
            {
                string strEventLogRepositoryPath = string.Format(@"\\{0}\{1}", strServer, "EventLogRepository");
                string strTnSRepositoryPath = string.Format(@"\\{0}\{1}", strServer, "TnSRepository");

                if (Directory.Exists(strEventLogRepositoryPath))
                {
                    Repository.GetLastStoredEvent(strEventLogRepositoryPath, strServer, strEventLog, ref ulOffset, ref ulRecordNo, true);
                }
                if (ulOffset == 0)
                {
                    Repository.GetLastStoredEvent(strTnSRepositoryPath, strServer, strEventLog, ref ulOffset, ref ulRecordNo, true);
                }
            }
            else
            {
                Repository.GetLastStoredEvent(strTempDest, strServer, strEventLog, ref ulOffset, ref ulRecordNo);
            }

            ITaskConfig task = new TaskConfigClass();

            task.SetSavePath(strTempDest);
            task.SetEventLog(strEventLog);
            task.SetLastPosition(ulOffset, ulRecordNo);
            task.SetFilter(strFilter);

            if (bCustomer)
            {
                AddMonitoringEvents(ref task);
            }

            string strXML = task.Commit();

            ICollectEngine_2 eg = new CollectEngine_2Class();

            bool bUseAgents = false;

            // Sets the shared profile flag on every call, so ReadCollectMode starts from AgentLess
            // and only the ini file can change the mode.
            m_taskInfo.bUseAgents = true;
            CollectMode use4Agent = ReadCollectMode(strServer, m_taskInfo.bUseAgents);
            if (use4Agent == CollectMode.NoAgent)
            {
                Trace.TraceInformation(string.Format("Agents for collection will not be used. Server {0} will be collected without installing agents", strServer));
                // Returns before any session is created, so nothing is collected and no warning is
                // recorded for this log.
                return;
            }

            if (use4Agent == CollectMode.AgentLess)
            {
                bUseAgents = true;
                Trace.TraceInformation(string.Format("Agents for collection will be used. Server {0} will be collected by the scheduled task", strServer));
            }
            else if (use4Agent == CollectMode.Agent)
            {
                bUseAgents = false;
                Trace.TraceInformation(
                    string.Format(
                        "Agents for collection will be used. Server {0} will be collected by agent without installing",
                        strServer));
            }

            // The third argument is true unless network traffic is being minimized.
            ICollectSession session = eg.CreateSession(strServer, bUseAgents, !m_taskInfo.bMinimizeNetworkTraffic);
            string strTaskId = session.AddTask(strXML);

            session.Run(Program.SessionName);

            string strRetVal = session.GetTaskResult(strTaskId);
            
            ITaskResult retval = new TaskResultClass();

            retval.Init(strRetVal);

            // The warning text and the error text are both appended to the same timestamped file
            // and to the caller's accumulated string.
            strWarn = retval.Warning;

            string strFileName = retval.EventFileName; 

            if (strWarn.Length != 0)
            {
                string strTemp =  strServer + " " + strWarn;
                Trace.TraceInformation(strTemp);
                strCalculatedWarn = strCalculatedWarn + strServer + " " + strWarn + Environment.NewLine;

                StreamWriter w = new StreamWriter(strWarnPath, true, Globals.EncodingDumpErrorFile);
                w.WriteLine(strServer + " " + strWarn);
                w.Close();
            }

            // Error text is recorded only when the error code is non-zero and the text is not
            // empty.
            if (retval.ErrorCode != 0 && !string.IsNullOrEmpty(retval.ErrorText))
            {
                strCalculatedWarn = strCalculatedWarn + strServer + " " + retval.ErrorText + Environment.NewLine;
                StreamWriter w = new StreamWriter(strWarnPath, true, Globals.EncodingDumpErrorFile);
                w.WriteLine(strServer + " " + retval.ErrorText);
                w.Close();
            }
        }
        catch (COMException cmexp)
        {
            // A COM failure is traced and added to the caller's string but not written to the
            // warning file. strWarn is normally still empty here, so the exception message is
            // used.
            string strWarnMsg = strServer + " ";                
            if (strWarn.Length != 0)
                strWarnMsg += strWarn;
            else
                strWarnMsg += cmexp.Message;

            Trace.TraceError(strWarnMsg + cmexp.StackTrace);

            strCalculatedWarn = strCalculatedWarn + strWarnMsg + Environment.NewLine; 
        }
        catch (Exception sexp)
        {
            string strErr = "Error while collecting, error detail " + sexp.Message;
            Trace.TraceError(strErr + @" " + sexp.ToString());

            // A general failure is written to the file only if the server folder exists, since the
            // first step may have been what failed.
            if (Directory.Exists(strTempDest))
            {
                StreamWriter w = new StreamWriter(strWarnPath, true, Globals.EncodingDumpErrorFile);
                w.WriteLine(strServer  + @" " + strErr +@" " + strEventLog);
                w.Close();
            }
        }                  
    }


    /// <summary>
    /// The first event type is always added. The second is added only in monitoring mode, which
    /// CollectAll set from the profile.
    /// </summary>
    private void AddMonitoringEvents(
        ref ITaskConfig task)
    {
        task.AddPolicyAuditEventTypeEx(AuditCategoryObjectAccess, AuditStatusSuccess);

        if (m_bMonMode)
        {
            task.AddPolicyAuditEventTypeEx(AuditCategoryAccountManagement, AuditStatusSuccess);
        }
    }
    

    public static CollectMode ReadCollectMode(string strServer, bool bUserAgent)
    {
        // Sets the default from the flag: true gives AgentLess, false gives Agent.
        CollectMode use4Agent = bUserAgent ? CollectMode.AgentLess : CollectMode.Agent;

        string strSoftwareConfigPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Software_Configuration.ini");
        if (File.Exists(strSoftwareConfigPath))
        {
            // Reads Software_Configuration.ini from the executable's folder line by line. Lines
            // are trimmed, lines starting with '#' are skipped, and each remaining line is split
            // at '='.
            StreamReader strmReader = new StreamReader(strSoftwareConfigPath, System.Text.Encoding.Default);
            do
            {
                string strLine = strmReader.ReadLine();
                if (!String.IsNullOrEmpty(strLine))
                {
                    strLine = strLine.Trim();
                    if (strLine.Length == 0) continue;

                    if (strLine[0] == '#') continue;

                    string[] strSplitted = strLine.Split('=');
                    if (strSplitted.Length >= 2)
                    {
                        // Server names are compared case-insensitively against the text before the
                        // first '='. The key is not trimmed separately, so "SRV01 =AgentOn" does
                        // not match SRV01.
                        if (String.Compare(strSplitted[0], strServer, true) == 0)
                        {
                            // Only the text between the first and second '=' is used. For example,
                            // "SRV01=AgentOn" gives Agent and "SRV01=NoAgentOff" gives NoAgent.
                            string strVal = strSplitted[1];
                            if (String.Compare(strVal, "AgentOn", true) == 0)
                            {
                                use4Agent = CollectMode.Agent;
                            }
                            else if (String.Compare(strVal, "AgentOff", true) == 0)
                            {
                                use4Agent = CollectMode.AgentLess;
                            }
                            else if (String.Compare(strVal, "NoAgentOff", true) == 0)
                            {
                                use4Agent = CollectMode.NoAgent;
                            }
                            // The first matching line ends the scan even if its value is unknown,
                            // in which case the default is kept.
                            break;
                        }
                    }
                }
            }
            while (!strmReader.EndOfStream);
            strmReader.Close();
        }

        return use4Agent;
    }

    public static string FormatTimestamp(DateTime dt)
    {
        // Fields are not zero-padded, so year Y, month 3, day 7 and 9:05:02 give "Y_3_7_9_5_2".
        return dt.Year + "_" + dt.Month + "_" + dt.Day + "_" + dt.Hour + "_" + dt.Minute + "_" + dt.Second;
    }

    public static string GetConfigPath(string strFileName)
    {
        string strCurPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        // Example: the profile name "Weekly" resolves to Weekly.xml in the executable's folder.
        string strRunProfilePath = Path.Combine(strCurPath, strFileName + @".xml");
        return strRunProfilePath;
    }
}
