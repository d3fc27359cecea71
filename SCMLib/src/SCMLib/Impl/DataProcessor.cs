/*
 * Runs one monitoring job from start to finish. It resolves the job's server list and collects
 * data from each server on a bounded set of worker threads. It then merges the per-thread errors
 * and checks license counts, and, when analysis is enabled, sends subscriptions, builds and emails
 * reports and saves a session record. Worker threads hand results back through the DataSaver
 * objects gathered in dss and through an error list created for each thread; validServers is
 * passed to every thread and read only after all of them are gone. WithAnalysis must be set before
 * Run, because it is read both when threads are created and after collection.
 */
using System;
using System.IO;
using System.Threading;
using EllaVanLib;
using System.Collections.Generic;
using System.Diagnostics;
using EllaVanLib.DataBase.SC;
using EllaVanLib.Parsers;
using SCMLib.DatabaseManagement;
using SCMLib.Agent;
using SCMLib.Activity;
using EllaVanLib.DataBase.DC;
using SCMLib.ServerSessions;
using SCMLib.EventAnalysis;
using SCMLib.ComputerCollections;
using SCMLib.ServerSessions.Version0;
using SCMLib.EventAnalysis.Streams;
using EllaVanLib.SC;
using EllaVanLib.AD;
using ICSharpCode.SharpZipLib.Zip;
using SCMLib.Properties;
using ADType = SCMLib.ComputerCollections.ADType;
using sessioninterfaces;
using SCMLib.RENVOFEN;
using SCMLib.RENVOFEN.RenvofenSessions.Version0;
using System.Management;
using SCMLib.TaskInfo.Version2;
using SCMLib.Reporting;
using SCMLib.ServerAnalysis;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using System.Collections;

namespace SCMLib.Impl
{
    /// <summary>
    /// Главный класс обработки данных. Осуществляет сбор данных и синхронизирует разные потоки
    /// </summary>
    public class DataProcessor
    {
        /// <summary>
        /// Хранит информацию о задании (profileName, serverNameList, addsToSearchForOu,...)
        /// </summary>
        private SCMLib.TaskInfo.Version2.CTaskInfo taskInfo;

        /// <summary>
        /// Если задание выполняется в бесплатной версии, значением является EditionType.BasicEdition
        /// </summary>
        private EditionType editionType;

        /// <summary>
        /// На сколько объектов запуск не вятисняет лицензию
        /// </summary>
        private int actualItemsForCompCollections;

        /// <summary>
        /// Если true, SCM обработает собранные данные и создаст отчет
        /// </summary>
        private bool allowToAnalyzeData = false;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="taskInfo">Хранит информацию о задании (profileName, serverNameList, addsToSearchForOu,..)</param>
        /// <param name="edition">Если задание выполняется в бесплатной версии, значением является EditionType.BasicEdition</param>
        public DataProcessor(SCMLib.TaskInfo.Version2.CTaskInfo taskInfo, EditionType edition)
        {
            // The constructor only stores its arguments; nothing is validated or started until Run
            // is called.
            this.taskInfo = taskInfo;
            editionType = edition;
        }

        /// <summary>
        /// Если true, SCM обработает собранные данные и создаст отчет
        /// </summary>
        public bool WithAnalysis
        {
            // Read twice by Run: once per worker thread through SetCollectionEnabled, and once
            // after collection to decide whether reports, emails and the session record are
            // produced.
            get { return allowToAnalyzeData; }
            set { allowToAnalyzeData = value; }
        }

        /// <summary>
        /// Запускает мониторинг кофигурации
        /// </summary>
        public void Run()
        {
            Tracer.TraceFormatInfo(StringResolver.axq(1787404832));

            ServerHelper serverHelper = new ServerHelper();
            List<Error> newErrorList = new List<Error>();
            // GetServers adds its own resolution problems to newErrorList, so that list already
            // holds errors before any thread starts.
            List<string> serverNamesAD = taskInfo.GetServers(newErrorList);
            // The names go into a set keyed with StringComparer.OrdinalIgnoreCase, and the work
            // queue is built from this set rather than from the raw list.
            SCMLib.EventAnalysis.Streams.HashSet<string> serverNamesAD2 = new SCMLib.EventAnalysis.Streams.HashSet<string>(StringComparer.OrdinalIgnoreCase);
            serverNamesAD2.Put(serverNamesAD);
            // An empty list is recorded as one error, with the message chosen by Globals.Edition,
            // but the run continues. The "no servers found" check further down is skipped in this
            // case because it also requires a non-empty list.
            if (serverNamesAD.Count == 0)
            {
                if (Globals.Edition == EditionType.FullEdition)
                    newErrorList.Add(new Error(SeverityLevel.Error, Environment.MachineName, SCMLib.Properties.Resources.STR_ERROR_NO_SUITABLE_OBJ_IN_MO));
                else
                    newErrorList.Add(new Error(SeverityLevel.Error, Environment.MachineName, SCMLib.Properties.Resources.STR_ERROR_NO_SUITABLE_OBJ_IN_CONFIG));
            }

            // Holds the DataSaver of every thread that finished or timed out with data; the
            // report, email and session steps all read this list.
            List<DataSaver> dss = new List<DataSaver>();
            Tracer.TraceFormatInfo(StringResolver.axq(1787404864), taskInfo.ConfigureAuditOnServers);
            Tracer.TraceFormatInfo(StringResolver.axq(1787404909), taskInfo.bUseAgents);
            Tracer.TraceFormatInfo(StringResolver.axq(1787404699), Globals.Edition);

            Tracer.TraceFormatInfo(StringResolver.axq(1787404724));
            // Only the path is made here; the directory is created just before report building,
            // and the finally block deletes it if it exists.
            string tempPath = Funcs.Combine(Path.GetTempPath(), Path.GetRandomFileName());

            // Shared by all worker threads through their constructor. Afterwards its size decides
            // the "not found" error and the number of licensed items.
            SCMLib.EventAnalysis.Streams.HashSet<BaseNode> validServers = new SCMLib.EventAnalysis.Streams.HashSet<BaseNode>(new NodeComparer2<BaseNode>());
            try
            {
                // The task's own thread and time limits replace the defaults only when they are
                // set.
                ThreadLimits limits = ThreadLimits.DefaultThreadLimits;
                if (taskInfo.ThreadLimits != null)
                {
                    limits = taskInfo.ThreadLimits;
                }

                int maxThreads = limits.MaxThreads;

                TimeLimits timeLimits = TimeLimits.DefaultTimeLimits;
                if (taskInfo.TimeLimits != null)
                {
                    timeLimits = taskInfo.TimeLimits;
                }

                // One Concurrency object built from limits.Settings is registered with every
                // worker thread.
                Concurrency concurrency = new Concurrency(limits.Settings);

                Tracer.TraceFormatInfo(StringResolver.axq(1787404759), limits);
                Tracer.TraceFormatInfo(StringResolver.axq(1787404750), timeLimits);
                
                Queue<string> serverNamesQueue = new Queue<string>(serverNamesAD2.GetCollection());
                
                List<ThreadWrapper> workerThreads = new List<ThreadWrapper>(maxThreads);
                // Each thread writes to its own error list instead of to newErrorList; these lists
                // are merged only after the scheduling loop ends.
                List<List<Error>> listOfErrorListsForThreads = new List<List<Error>>(maxThreads);
                
                // Scheduling loop: fill free slots up to maxThreads, poll each running thread,
                // then wait one second. For example, with maxThreads 4 and 10 servers, 4 threads
                // start, and each poll replaces finished or timed-out threads until the queue is
                // empty and none remain. If maxThreads is zero or less, no thread starts and the
                // loop exits on its first pass.
                while (true)
                {
                    // Creates worker threads and add them to the buffer
                    while (workerThreads.Count < maxThreads && serverNamesQueue.Count > 0)
                    {
                        // Gets a server name from the sharedQueue instance.
                        string serverName = serverNamesQueue.Dequeue();
                        
                        // Creates a wrapper object to use in threading operations.
                        List<Error> wrapperErrorList = new List<Error>();
                        // The list is registered before the thread starts, so that thread's errors
                        // are merged even if it is later aborted for running too long.
                        listOfErrorListsForThreads.Add(wrapperErrorList);

                        // Create a wrapper object for the thread.
                        ServerCollectionThread threadWrapperAuditor =
                            new ServerCollectionThread(serverName, taskInfo, validServers, wrapperErrorList);
                        threadWrapperAuditor.SetCollectionEnabled(allowToAnalyzeData);
                        threadWrapperAuditor.RegisterConcurrency(concurrency);
                        threadWrapperAuditor.ApplyTimeLimits(timeLimits);

                        // Add thread to collection
                        workerThreads.Add(threadWrapperAuditor);

                        // Thread starts.
                        threadWrapperAuditor.Start();
                        Tracer.TraceFormatInfo(StringResolver.axq(1787404775), serverName);
                    }

                    // If there are no threads alive and no more servers to process, the method exits.
                    if (workerThreads.Count == 0)
                    {
                        // The list can only be empty here when the queue is also empty (given a
                        // positive maxThreads), because the inner loop above refills free slots
                        // first.
                        break;
                    }

                    // A copy is neede to prevent an exception being thrown during the iteration
                    List<ThreadWrapper> workerThreadsCopy = new List<ThreadWrapper>(workerThreads);

                    // Checks the status of each thread in the workerThread collection.
                    foreach (ThreadWrapper wt in workerThreadsCopy)
                    {
                        // The cast holds because only ServerCollectionThread instances are ever
                        // added to workerThreads.
                        ServerCollectionThread audThreadWr = wt as ServerCollectionThread;

                        // If a thread is done, keep its collected data
                        if (!wt.IsAlive)
                        {
                            // A thread may finish without a DataSaver; it is still removed from
                            // the list, and only its error list contributes to the result.
                            if (audThreadWr.GetDataSaver() != null)
                            {
                                dss.Add(audThreadWr.GetDataSaver());
                                audThreadWr.GetDataSaver().SaveSession(true);
                            }
                            workerThreads.Remove(wt);
                            Tracer.TraceFormatInfo(StringResolver.axq(1787404555), audThreadWr.GetServerName(), DateTime.Now.ToLongTimeString());
                            continue;
                        }
                        // If the thread is hanging..
                        else if (audThreadWr.GetTimeLimitTracker().IsOutOfTimeoutAllowed())
                        {
                            // A thread past its allowed time keeps the data it has saved so far,
                            // marked with an extra error, and is then aborted. The trace records
                            // the section it was stuck in.
                            Tracer.TraceFormatInfo(StringResolver.axq(1787404589), audThreadWr.GetServerName(), audThreadWr.GetTimeLimitTracker().GetSectionName());
                            if (audThreadWr.GetDataSaver() != null)
                            {
                                audThreadWr.GetDataSaver().AddError(new Error(SeverityLevel.Error, audThreadWr.GetServerName(), Resources.AuditDataProcessingIsTakingTooLong));
                                dss.Add(audThreadWr.GetDataSaver());
                                audThreadWr.GetDataSaver().SaveSession(true);
                            }
                            // Abort runs through HangingMethodWrapper with the value 5, and any
                            // exception is only traced, so the thread is removed from the list
                            // whether or not the abort succeeded.
                            HangingMethodWrapper.Executable abortMethod = wt.Abort;
                            HangingMethodWrapper methodRunner = new HangingMethodWrapper(abortMethod, 5);
                            try
                            {
                                methodRunner.Execute();
                            }
                            catch (Exception ex)
                            {
                                Tracer.TraceFormatInfo(StringResolver.axq(1787404647), audThreadWr.GetServerName(), ex);
                            }
                            workerThreads.Remove(wt);
                        }
                    }
                    // Waits 1 second between each iteration
                    System.Threading.Thread.CurrentThread.Join(1000);
                }
               
  
                // Merging happens after the loop, so every thread has either ended or been removed
                // before its errors are read.
                foreach (List<Error> errorList in listOfErrorListsForThreads)
                {
                    newErrorList.AddRange(errorList);
                }
                // Servers were named, but no worker thread added any of them to validServers.
                if ((serverNamesAD.Count != 0) && validServers.GetCollection().Count == 0)
                {
                    newErrorList.Add(new Error(SeverityLevel.Error, Environment.MachineName, Resources.STR_ERR_NOT_FOUND_SERVERS));
                }
                
                // In the full edition, each valid server counts as one LicensedItem. If the update
                // or query throws, actualItemsForCompCollections keeps its previous value, which
                // is 0 on a fresh instance, so the limit check passes. For example, with
                // LicensedUsers 50 and 60 actual items, an error is added, but reporting still
                // goes ahead.
                if (Globals.Edition == EditionType.FullEdition)
                {
                    List<LicensedItem> items = new List<LicensedItem>();
                    foreach (BaseNode node in validServers.GetCollection())
                    {
                        items.Add(new LicensedItem(node.ServerData.ServerName, StringResolver.axq(1787404473)));
                    }

                    try
                    {
                        // Updating actual items count
                        LicEnforcementHelper.UpdateActualItemsCount(StringResolver.axq(1787412874), taskInfo.profileName, items);

                        // Getting actual items(lic enforcement API interface)
                        actualItemsForCompCollections = LicEnforcementHelper.GetActualItemsForCompCollections(
                            StringResolver.axq(1787412874),
                            LicHelper.ItemsCounter);
                    }
                    catch (Exception exc)
                    {
                        Tracer.TraceFormatInfo(StringResolver.axq(1787404462), exc);
                    }

                    if (actualItemsForCompCollections > Globals.LicensedUsers)
                    {
                        string str = string.Format(Globals.LicenseHelper(false).STR_ERR_CANT_ALL_USER_ABOVE_LICENSE_COUNT, Globals.LicensedUsers);
                        Tracer.TraceFormatInfo(str);
                        newErrorList.Add(new Error(SeverityLevel.Error, Environment.MachineName, str));
                    }

                }

                // carry changes to DB                
                if (allowToAnalyzeData)
                {
                    // ReportSender and ReportBuilder receive the editionType field, while the
                    // branches here test Globals.Edition.
                    ReportSender system = new ReportSender(taskInfo, editionType);

                    if (Globals.Edition == EditionType.FullEdition)
                    {
                        Tracer.TraceFormatInfo(StringResolver.axq(1787404488));
                        // Starting from an empty array keeps the loop below valid when
                        // SendSubscription throws. Each address it does return becomes a warning.
                        string[] emailsList = new string[0];
                        try
                        {
                            system.SendSubscription(taskInfo, out emailsList);
                        }
                        catch (Exception ex)
                        {
                            newErrorList.Add(new Error(SeverityLevel.Error, Environment.MachineName, string.Format(Resources.STR_ERR_SEND_SRS_SUBSCR, ex.Message)));
                            Tracer.TraceFormatInfo(Resources.STR_ERR_SEND_SRS_SUBSCR, ex);
                        }
                        foreach (string email in emailsList)
                            newErrorList.Add(new Error(SeverityLevel.Warning, Environment.MachineName, string.Format(Resources.STR_ERR_SEND_SRS_SUBSCR, email)));
                    }

                    // Creates and sends message to recipients
                    Tracer.TraceFormatInfo(StringResolver.axq(1787404521));
                    Funcs.CreateDirectory(tempPath);
                    ReportBuilder reportBuilder = new ReportBuilder(taskInfo, tempPath, editionType);
                    
                    // Starts empty so that emailing still runs, with no reports, when building
                    // fails. Errors added after BuildReport2 (send and session failures) reach
                    // only the later steps and the final trace.
                    List<EmailReport> reports = new List<EmailReport>();                    
                    try
                    {
                        // Generates the report
                        reports = reportBuilder.BuildReport2(dss, newErrorList);
                    }
                    catch (Exception ex)
                    {
                        newErrorList.Add(new Error(SeverityLevel.Error, Environment.MachineName, string.Format(Resources.STR_ERR_BUILD_REPORT, ex.Message)));
                        Tracer.TraceFormatInfo(Resources.STR_ERR_BUILD_REPORT, ex);
                    }

                    Tracer.TraceFormatInfo(StringResolver.axq(1787404299));
                    try
                    {
                        // Email with this report will be sent
                        system.SendEmailReports(dss, reports, newErrorList);
                    }
                    catch (Exception ex)
                    {
                        newErrorList.Add(new Error(SeverityLevel.Error, Environment.MachineName, string.Format(Resources.STR_ERR_SEND_EMAIL, ex.Message)));
                        Tracer.TraceFormatInfo(Resources.STR_ERR_SEND_EMAIL, ex);
                    }

                    if (Globals.Edition == EditionType.FullEdition)
                    {
                        // Save renvofen session info
                        Tracer.TraceFormatInfo(StringResolver.axq(1787404334));
                        // The session record is built from the same dss list. Old sessions are
                        // then pruned, keeping iMonthsToSave months when history is enabled and
                        // passing 0 otherwise.
                        RenvofenSession renvofenSession = SessionHelper.CreateRenvofenSession(dss, taskInfo, newErrorList);
                        string renvofenSessionPath = SessionHelper.GetRenvofenSessionPath(taskInfo);
                        try
                        {
                            SessionHelper.SaveRenvofenSession(renvofenSession, renvofenSessionPath);
                            SessionHelper.DeleteOldSessionsExceptTwo(
                                taskInfo.strLocalSavePath, 
                                taskInfo.profileName, 
                                taskInfo.bSaveHistory ? taskInfo.iMonthsToSave : 0,
                                0);
                        }
                        catch (Exception ex)
                        {
                            Tracer.TraceFormatInfo(StringResolver.axq(1787404406), renvofenSessionPath, ex);
                        }
                    }

                    // The final trace lists every collected error's text, one per line.
                    if (newErrorList.Count > 0)
                    {
                        string errorText = string.Empty;
                        foreach (Error e in newErrorList)
                        {
                            errorText += e.Text + Environment.NewLine;
                        }
                        Tracer.TraceFormatInfo(String.Format(Resources.STR_ERR_FINISHED, errorText));
                    }
                    else
                    {
                        Trace.TraceInformation(Resources.STR_INFO_FINISHED);
                    }
                    Tracer.TraceFormatInfo(StringResolver.axq(1787408256));
                }
            }
            catch (Exception ex)
            {
                // Any exception escaping the steps above stops the rest of Run and is only traced.
                Tracer.TraceFormatInfo(StringResolver.axq(1787408289), ex);
            }
            finally
            {
                try
                {
                    // A failure to delete the temporary directory is traced and not rethrown.
                    if (Directory.Exists(tempPath))
                    {
                        Directory.Delete(tempPath, true);
                    }
                }
                catch (Exception ex)
                {
                    Tracer.TraceFormatInfo(StringResolver.axq(1787423092), tempPath, ex);
                }
            }
        }
    }
}
