/*
 * Collects a server's audit data into a zipped snapshot file and registers it with a DataSaver.
 * SaveSnapshot builds a SnapshotCollector. Its Run clears any earlier dump, opens a zip writer,
 * and walks a list of ServerInfoProvider objects in order, writing each RecordBuilder they yield
 * as one line of text. Targets whose profile name or server is in the omit list are skipped.
 * Provider and record failures go through ErrorCallback, which drops errors for records outside
 * the audited categories and limits how many warnings each error code may add per provider. Once
 * the file is written, it is passed to DataSaver.AddSystemSnapshot.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Threading;

using System.Collections;

using SCMLib.DNS;
using SCMLib.TaskInfo.Version2;
using SCMLib.ServerAnalysis;
using SCMLib.ServerSessions;
using SCMLib.EventAnalysis;
using SCMLib.EventAnalysis.Streams;
using SCMLib.Properties;
using System.Xml.Serialization;
using System.Security.Principal;

namespace SCMLib.DataCollecting
{
    /// <summary>
    /// Checks node's WMI-data according to given account and audit settings.
    /// </summary>
    /// <remarks>This version store it data in separate file</remarks>
    public partial class WMISnapShot
    {
        #region Class members

        #region Instantiation support

        /// <summary>
        /// Handed to each collector; its Node supplies the server being audited, its SaveToDir the
        /// output folder, and it receives errors and the finished snapshot.
        /// </summary>
        private DataSaver dataSaver;
        /// <summary>
        /// Audit configuration passed to the collector; it decides DNS collection, audit setup on
        /// servers and which categories have their errors reported.
        /// </summary>
        private SCMLib.TaskInfo.Version2.CTaskInfo taskInfo;

        /// <summary>
        /// Settings passed to each SnapshotCollector and from there to the registry, local account
        /// and software providers. The collector keeps this same instance, so changes made through
        /// Options before SaveSnapshot apply to the next run.
        /// </summary>
        public class SnapshotOptions
        {
            /// <summary>
            /// Gets or sets information about whether is local audit performed.
            /// </summary>
            public bool IsLocal
            {
                get { return isLocal; }
                set { isLocal = value; }
            }
            private bool isLocal;

            /// <summary>
            /// Gets or sets list of privileges which must be enabled in remote audit.
            /// </summary>
            public List<string> Privileges
            {
                get { return privileges; }
                set { privileges = value; }
            }
            /// <summary>
            /// Starts as an empty list, so callers can add privileges without assigning the
            /// property first.
            /// </summary>
            private List<string> privileges = new List<string>();

            /// <summary>
            /// Gets or sets identity translator used when aduit performed.
            /// </summary>
            public IIdentityTranslator IdentityTranslator
            {
                get { return identityTranslator; }
                set { identityTranslator = value; }
            }
            private IIdentityTranslator identityTranslator;
        }

        /// <summary>
        /// Created once per WMISnapShot and exposed read-only through Options; callers change its
        /// properties rather than replace it.
        /// </summary>
        private SnapshotOptions options = new SnapshotOptions();

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="dataSaver">Saves the data as the operation goes on</param>
        /// <param name="taskInfo">Audit configurtion</param>
        /// <param name="omitList">List of objects to skip during audit</param>
        public WMISnapShot(DataSaver dataSaver, 
                            SCMLib.TaskInfo.Version2.CTaskInfo taskInfo,
                            IEnumerable<String> omitList) 
        {
            this.dataSaver = dataSaver;
            this.taskInfo = taskInfo;
            this.omitList = omitList;
        }
        /// <summary>
        /// Names of objects to skip; read into an OmitStoreReader at the start of each collection
        /// run.
        /// </summary>
        private IEnumerable<String> omitList;
        #endregion

        #region Properties
        public SnapshotOptions Options
        {
            get { return options; }
        }
        #endregion 

        /// <summary>
        /// Collect information about the server.
        /// </summary>
        public void SaveSnapshot()
        {            
            // When oldSnapshot is set, SaveOldSnapshot handles the save instead, and no collector
            // is created or traced.
            if (oldSnapshot != null) { SaveOldSnapshot(); return; }
            SnapshotCollector snapshotWriter;

            Trace.TraceInformation(Resources.WMISnapshotSaveOperationStarted);
            try
            {
                // A new collector is built on each call, so its error counters and file names
                // start fresh every time.
                snapshotWriter = new SnapshotCollector(dataSaver, taskInfo, omitList,options);
                // Exceptions that escape Run, such as a failure deleting the old dump or opening
                // the writer, skip AddSystemSnapshot and reach the catch below.
                snapshotWriter.Run();
            }
            catch (Exception ex)
            {
                Trace.TraceInformation(Resources.WMISnapshotSaveOperationFailed + ex.ToString());
                // Rethrown after tracing, so the caller still sees the failure and the finished
                // message is not traced.
                throw;
            }

            Trace.TraceInformation(Resources.WMISnapshotSaveOperationFinished);
        }

        #endregion
        #region Inner types
        /// <summary>
        /// Implements strategy for saving the snapshot.
        /// </summary>
        private sealed class SnapshotCollector
        {
            #region Class members
            private BaseNode node;
            private SCMLib.TaskInfo.Version2.CTaskInfo taskInfo;
            protected bool dnsSnapshotCollected = false; // Indicates whether DNS WMI data snapshot have been collected by anyone
            protected bool dnsRecordCollected = false // Indicates whether DNS Record (SOA and domain name) have been collected for server
                ;
            private DataSaver dataSaver; // Object which manages log 
            /// <summary>
            /// Describes the snapshot file; it is registered with the DataSaver only after Process
            /// has written the dump.
            /// </summary>
            private SystemSnapshotFile currentLogFile;
            private IEnumerable<String> omitList;
            
            // number of allowed errors for a given error code
            private Dictionary<int, int> errorCount = new Dictionary<int, int>();  
            
            private SnapshotOptions options;

            private String zippedDumpName;

            /// <summary>
            /// Full path of the dump: the DataSaver's SaveToDir joined with the snapshot file name.
            /// The zip writer writes here, and the DNS collection appends ".xml" to it.
            /// </summary>
            private String finalFileName 
                = String.Empty;
            private String currentFileName 
                = String.Empty;
            /// <summary>
            /// Set of masks of objects rrelated to audit categories
            /// </summary>
            private static Dictionary<ReportFlags, LinkedList<ObjectMask>> objectMask = FillObjectMasks();

            #endregion
            #region Constructors on destroyers
            public SnapshotCollector(DataSaver dataSaver, 
                                SCMLib.TaskInfo.Version2.CTaskInfo taskInfo,
                                IEnumerable<String> omitList,
                                SnapshotOptions options)
            {
                this.dataSaver = dataSaver;
                this.options = options;
                this.node = dataSaver.Node;
                // The name comes from the DataSaver, so the file name is settled before any data
                // is collected.
                this.currentLogFile = new SystemSnapshotFile(dataSaver.ConstructSnapshotName(), 1);

                this.finalFileName = Funcs.Combine(dataSaver.SaveToDir, currentLogFile.FileName);

                this.taskInfo = taskInfo;

                this.zippedDumpName = finalFileName + ".zip";

                this.omitList = omitList;
            }

            #endregion

            /// <summary>
            /// Gets file, containing last dump.
            /// </summary>
            /// <returns>The file, containing last dup.</returns>
            public String GetDumpFile()
            {
                return finalFileName;
            }


            #region Functions

            /// <summary>
            /// Creates the ServerInfoProvider objects used for the audit.
            /// </summary>
            /// <param name="omit">Omit store passed to each provider.</param>
            /// <returns>Created data providers.</returns>
            private IEnumerable<ServerInfoProvider> GetServerInfoProvider(IOmitStore omit)
            {
                // Providers run in this order in Process, so their records appear in the dump in
                // the same order. The three WmiClassListProvider entries differ only in the class
                // list resource they read.
                ServerInfoProvider[] infoProviders = new ServerInfoProvider[]
                {
                    new AccountProvider(node.ServerData,
                                        this.ErrorCallback,
                                        omit
                                        ),

                    new RegistryDataProvider(node.ServerData,
                                                  this.ErrorCallback,
                                                  omit,
                                                  options,
                                                  taskInfo.bUseAgents),

                    new WmiSecureQuery(node.ServerData,
                                       this.ErrorCallback,
                                       omit),

                    new LocalAccountProvider(node.ServerData,
                                             this.ErrorCallback,
                                             omit,
                                             options),

                    new SoftwareInstallationProvider(node.ServerData,
                                                     this.ErrorCallback,
                                                     omit,
                                                     options),

                    new WmiClassListProvider(node.ServerData,
                                            this.ErrorCallback,
                                            Resources.HardwareAndSystemDrivesClassList,
                                            omit,
                                            String.Empty),

                    new WmiClassListProvider(node.ServerData,
                                            this.ErrorCallback,
                                            Resources.ServicesClassList,
                                            omit,
                                            String.Empty),

                    new WmiClassListProvider(node.ServerData,
                                            this.ErrorCallback,
                                            Resources.GeneralComputerSettingsClassList,
                                            omit,
                                            String.Empty),

                    new WmiServerInfoCollector(node.ServerData,
                                            this.ErrorCallback,
                                            omit),
                };

                // the DNS server's zones and records, when the profile audits DNS (full edition)
                if (Globals.m_bFullVersion && taskInfo.IsDNSNeed())
                {
                    // The array is copied into a list so the DNS provider can be appended after
                    // every other provider.
                    List<ServerInfoProvider> withDns = new List<ServerInfoProvider>(infoProviders);
                    withDns.Add(new DnsDataProvider(node.ServerData, this.ErrorCallback, omit));
                    return withDns;
                }

                return infoProviders;

            }

            /// <summary>
            /// Checks whether errors for the given record should be suppressed,
            /// based on the audited categories.
            /// </summary>
            /// <param name="item">Record in question.</param>
            /// <returns>True when errors for the record should be suppressed.</returns>
            private bool DetectAuditCategory(RecordBuilder item)
            {
                // With no record or no masks, for example when FillObjectMasks failed, nothing is
                // suppressed and every error is reported.
                if (item == null || objectMask.Count == 0)
                {
                    return false;
                }

                // Looks for the first audited category whose masks match the record; if none
                // matches, the loop ends and errors for the record are suppressed.
                foreach (ReportFlags flag in taskInfo.Configuration.Audit.Flags)
                {
                    if (objectMask.ContainsKey(flag))
                    {
                        if (item.IsMatch(objectMask[flag]))
                        {
                            // A matching category that Configuration.RegistryAudit does not enable
                            // keeps the error visible.
                            if (!Configuration.RegistryAudit[flag])
	                        {
                                return false;
	                        }
                            // Narrows to a specific registry category: the first non-general flag
                            // whose masks also match decides, and the error is suppressed exactly
                            // when the task does not audit that category.
                            foreach (ReportFlags ospecificflag in Configuration.RegistryAudit.Flags)
                            {
                                if (ospecificflag != ReportFlags.RegistryGeneral 
                                    && item.IsMatch(objectMask[ospecificflag]))
                                {
                                    return !taskInfo.Configuration.Audit[ospecificflag];
                                }
                            }

                            // This one not interested for any category
                            return false;
                        }
                    }
                }
                
                // Reached only when no audited category matched the record, so its errors fall
                // outside this audit and are hidden.
                return true;
            }

            /// <summary>
            /// Filters and throttles provider errors, returning whether the caller should also
            /// trace the full exception. Counts are kept per error code and cleared before each
            /// provider. For code 5, the first error stores 2 and is reported. The second lowers it
            /// to 1 and the third to 0, both reported. The fourth adds one ErrTooMuchErrors warning
            /// naming the provider and sets -1, and later ones add nothing. Code 0 is never
            /// counted, so every such error is reported.
            /// </summary>
            private bool ErrorCallback(String errorMessage, Int32 errorCode, RecordBuilder record, String providerName)
            {
                // Suppressed errors are neither added nor traced.
                if (DetectAuditCategory(record))
                {
                    return false;
                }

                // too much errors from given provider (class)
                if (errorCode != 0 && errorCount.ContainsKey(errorCode))
                {
                    if (errorCount[errorCode] > 0)
                    {
                        --errorCount[errorCode];
                    }
                    else
                    {
                        // Only the step from 0 to -1 adds the warning, so it appears once per code
                        // per provider.
                        if (errorCount[errorCode] == 0)
                        {
                            dataSaver.AddError(SeverityLevel.Warning, String.Format(Resources.ErrTooMuchErrors, providerName));
                            --errorCount[errorCode];
                        }

                        // Past the limit, the full exception is still traced when
                        // Tracer.TraceLevel is 100.
                        return Tracer.TraceLevel == 100;
                    }
                }
                else
                {
                    // First occurrence of this code for the current provider; two more errors may
                    // be reported before throttling starts.
                    errorCount[errorCode] = 2;
                }
                
                // Reported errors are added as warnings, and the caller is told to trace the
                // details.
                dataSaver.AddError(SeverityLevel.Warning, errorMessage);
                return true;
            }

            /// <summary>
            /// Processes current server and writes all the output to zip file
            /// </summary>
            private void Process()
            {
                // Deleting the old dump first means a run that stops early never leaves data from
                // an earlier run behind.
                ClearOutputFile();

                IOmitStore omit = null;
                try
                {
	                // If the omit list cannot be read, a warning is added and collection goes on
	                // with omit left null, so nothing is skipped.
	                omit = new OmitStoreReader(this.omitList);
                }
                catch (Exception exOmt)
                {
                    dataSaver.AddError(SeverityLevel.Warning, String.Format(Resources.omitStoreReadError, exOmt.Message));
                    Trace.TraceError(exOmt.ToString());
                }

                // The using block disposes the writer on every path, including the early return
                // for omitted targets; in that case only the opening element has been written.
                using (IAccumulator<String> writer = GetZipWriter())
                {
                    try
                    {
                        // Omit audit if it's target (MO) is in omit list
                        if (omit != null && (omit.IsMOMatch(taskInfo.UnescapedProfileName) || omit.IsServerMatch(node.ServerData.ServerName)))
                        {
                            return;
                        }
                        // collect available data provids for system category
                        IEnumerable<ServerInfoProvider> enumerableProviders = GetServerInfoProvider(omit);
                        foreach (ServerInfoProvider provider in enumerableProviders)
                        {
                            // Throttling in ErrorCallback is reset for each provider, so one noisy
                            // provider cannot silence the next.
                            errorCount.Clear();
                            // Each provider is disposed after its data is read, whether or not it
                            // failed.
                            using (provider)
                            {
                                try
                                {
	                                provider.Init();

                                    // Audit configuration on the target is set up before any data
                                    // is read, and only when the task asks for it.
                                    if (taskInfo.ConfigureAuditOnServers)
                                    {
                                        provider.SetupAuditConfiguration();
                                    }

	                                // Records are written as they are produced; a failure writing
	                                // one record is reported and the loop moves on to the next.
	                                foreach (RecordBuilder item in provider.GetData())
	                                {
	                                    try
	                                    {
		                                    writer.Write(item.ToString());
	                                    }
	                                    catch (Exception exRec)
	                                    {
                                            String dumpStr = String.Format("{0}{1} WMI SERVER: {2}", Environment.NewLine, exRec.ToString(), node.ServerData.ServerName);

                                            // The error record is built from the server, the
                                            // provider's namespace and the first class in its
                                            // WMIClassList, so category filtering judges the
                                            // failure by that class.
                                            if (ErrorCallback(String.Format(Resources.EntryWriteFail, exRec.Message, node.ServerData.ServerName),
                                                ServerInfoProvider.GetVaildErrorCodeFromException(exRec),
                                                new RecordBuilder(node.ServerData.ServerName, provider.NameSpace, provider.WMIClassList[0]),
                                                provider.ToString()))
                                            {
                                                Trace.TraceError(dumpStr);
                                            }
            	                        }
	                                }
                                }
                                catch (Exception exData)
                                {
                                    String dumpStr = String.Format("{0}{1}\tProvider: {2} ,WMI SERVER: {3}", Environment.NewLine, exData.ToString(), provider.ToString(), node.ServerData.ServerName);
                                    
                                    // A failure in Init, in audit setup or while enumerating ends
                                    // this provider only; records already written stay in the
                                    // dump.
                                    if (ErrorCallback(String.Format(Resources.DataProvFail, exData.Message, provider.ToString(), node.ServerData.ServerName),
                                                ServerInfoProvider.GetVaildErrorCodeFromException(exData),
                                                new RecordBuilder(node.ServerData.ServerName, provider.NameSpace, provider.WMIClassList[0]),
                                                provider.ToString()))
                                    {
                                        Trace.TraceError(dumpStr);
                                    }

                                    // Marks every class of the failed provider as not found, so
                                    // the dump shows that data is missing rather than leaving it
                                    // out.
                                    UpdateNotFoundClasses(writer, provider);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures outside a single provider, such as building the provider list,
                        // stop the remaining providers and are added with Error severity. They do
                        // not go through ErrorCallback, so they are never throttled or suppressed.
                        String dumpStr = String.Format("{0}{1} WMI SERVER: {2}", Environment.NewLine, ex.ToString(), node.ServerData.ServerName);
                        Trace.TraceError(dumpStr);
	                    dataSaver.AddError(SeverityLevel.Error,
                                              String.Format(Resources.GeneralFailure,
                                                            ex.Message,
                                                            node.ServerData.ServerName)); 
                    }
                }

            }

            /// <summary>
            /// Writes one record per class in the provider's WMIClassList, each built with the
            /// not-found flag set, through the same writer as normal data.
            /// </summary>
            private void UpdateNotFoundClasses(IAccumulator<String> writer, ServerInfoProvider provider)
            {
                foreach (String wmiClass in provider.WMIClassList)
                {
                    writer.Write(new RecordBuilder(node.ServerData.ServerName,
                                                provider.NameSpace,
                                                wmiClass,
                                                true)  // not found flag
                                                .ToString()
                                 );
                }
            }

            /// <summary>
            /// Collects DNS objects from Active Directory into a file beside the snapshot,
            /// if DNS audit is required.
            /// </summary>
            private void UpdateDnsSnapshot()
            {
                // Runs only in the full edition when the task needs DNS, the same test that adds
                // DnsDataProvider.
                if (Globals.m_bFullVersion && taskInfo.IsDNSNeed())
                {
                    try
                    {
                        AuditOnDNS audit = new AuditOnDNS(node.ServerData.ServerName);
                        // Machines that AuditOnDNS reports as unsuitable are skipped without any
                        // message.
                        if (audit.IsMachineSuitable())
                        {
                            // The DNS objects go to a separate file, named after the dump with
                            // ".xml" appended, not into the zip.
                            audit.CollectDNSObjectsFromAD(this.finalFileName + ".xml");
                        }
                    }
                    catch (Exception exc)
                    {
                        // DNS failures are only traced, not added to the DataSaver.
                        Trace.TraceError(String.Format(Resources.DNSFailure, node.ServerData.ServerName, exc.ToString()));
                    }
                }
            }

            /// <summary>
            /// Opens the zip writer on the dump path and writes the opening &lt;Snapshot&gt;
            /// element, so the caller must dispose the returned writer.
            /// </summary>
            private IAccumulator<String> GetZipWriter()
            {
                // The converter is static and shared by all collectors; it is created on first
                // use.
                if (zipToBytes == null)
                {
                    zipToBytes = new ZipWriter<String>.ToByteArray(zipAsXml);
                }
                var writer = new ZipWriter<String>(GetDumpFile(), zipToBytes);
                writer.Write("<Snapshot>");
                return writer;
            }

            private void ClearOutputFile()
            {
                Trace.TraceInformation(String.Format(Resources.CleaningUpOutputFile, node.ServerData.ServerName,GetDumpFile()));

                // A dump left at the same path by an earlier run is deleted with a warning;
                // otherwise only the cleanup message is traced.
                if (File.Exists(GetDumpFile()))
                {
                    Trace.TraceWarning(String.Format(Resources.RemovingDetectedZip, GetDumpFile()));
                    File.Delete(GetDumpFile());
                }

            }

            /// <summary>
            /// Fills object masks array based on values from AUDIT tags, if it exists.
            /// </summary>
            /// <returns>Object mask values.</returns>
            private static Dictionary<ReportFlags, LinkedList<ObjectMask>> FillObjectMasks()
            {
                // Runs once, from the static field initializer, before the first SnapshotCollector
                // is used.
                Dictionary<ReportFlags, LinkedList<ObjectMask>> masks
                    = new Dictionary<ReportFlags, LinkedList<ObjectMask>>();

                try
                {
                    // The category list comes from the XML text returned by
                    // AuditSet.GetAuditString.
                    AuditSet auditSet = Funcs.XmlDeserialize<AuditSet>(AuditSet.GetAuditString());

                    foreach (AuditSet.Category category in auditSet.Categories)
                    {
                        // A repeated category flag replaces the earlier list, so only the last
                        // category with that flag keeps its masks.
                        masks[category.flags] = new LinkedList<ObjectMask>();
                        foreach (ObjectMask mask in category.masks)
                        {
                            masks[category.flags].AddLast(mask);
                        }

                    }
                }
                catch (System.Exception err)
                {
                    // On failure the masks read so far are kept; an empty result turns off error
                    // suppression in DetectAuditCategory.
                    Trace.TraceError(String.Format("Object mask failure: {0}", err));
                }

                return masks;
            }

            /// <summary>
            /// Main snapshot saving procedure.
            /// </summary>
            /// <remarks>Ensure thati procedure should not throw any exceptions.
            /// in the case exception is raised the application might continue work
            /// incorrectly.
            /// </remarks>
            public void Run()
            {
                // Process current server and dump snapshot file
                Process();

                // Snapshot file is ready, store or update it in some storage
                dataSaver.AddSystemSnapshot(currentLogFile);
            }
            /// <summary>
            /// Timer procedure
            /// </summary>
            /// <param name="arg">Not used.</param>
            public void TimerProcedure(object arg)
            {
                // Matches the object parameter of a TimerCallback; arg is ignored and each call
                // does a full Run.
                Run();
            }

            private void CloseZip(StreamWriter writer)
            {
                // Collects DNS objects only when dnsSnapshotCollected is set and
                // dnsRecordCollected is not; the writer argument is not read.
                if (dnsSnapshotCollected && !dnsRecordCollected)
                {
                    UpdateDnsSnapshot();
                }
            }

            /// <summary>
            /// Converter used by the zip accumulator.
            /// </summary>
            private static ZipWriter<String>.ToByteArray zipToBytes;

            private static Byte[] zipAsXml(String s)
            {
                // Converts each written string to bytes in Globals.EncodingDumpFile, appending a
                // line break so every record and the opening element sit on their own line.
                return Globals.EncodingDumpFile.GetBytes(s + Environment.NewLine);
            }

            #endregion
        }
        #endregion
    }
}
