/*
 * Watches a WMI scope on a background thread for instance operation events on rmiregistry.exe
 * processes and collects them in a dictionary keyed by process id and command line. ThreadImpl
 * builds the watcher, waits for events in one-second slices so it can notice stop requests, and
 * records each event under a lock on the dictionary, while TakeSnapshot copies and empties it
 * under the same lock. Any failure on the thread is kept in watchException and rethrown by
 * WaitForCompletion and TakeSnapshot.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Threading;
using SCMLib;
using SCMLib.Impl;

sealed class WmiEventWatcher : ThreadWrapper
{
    private ManagementScope scope;
    private string serverName;

    private ManagementEventWatcher watcher;
    private bool useFallback;
    private bool statusReceived;
    private Exception watchException;

    /// <summary>
    /// Shared between the worker thread and callers, and the dictionary object itself is the lock.
    /// GetFromEvent stores -1 as every value.
    /// </summary>
    private IDictionary<NamedIdKey, int> ProcessIds = new Dictionary<NamedIdKey, int>();

    public WmiEventWatcher(ManagementScope scope)
    {
        this.scope = scope;
        serverName = scope.Path.Server;
        IsBackground = true;
    }

    /// <summary>
    /// Polls once a second; returns after the watcher's first event or timeout, and throws instead
    /// if the thread failed first.
    /// </summary>
    public void WaitForCompletion()
    {
        while (!statusReceived)
        {
            if (watchException != null)
                throw watchException;

            Thread.Sleep(1000);
        }
    }

    public IDictionary<NamedIdKey, int> TakeSnapshot()
    {
        if (watchException != null)
            throw watchException;

        IDictionary<NamedIdKey, int> result = ProcessIds;
        IDictionary<NamedIdKey, int> SyncRoot = ProcessIds;

        Monitor.Enter(SyncRoot);
        try
        {
            // Copy then clear under one lock, so each event appears in exactly one snapshot; an
            // event stored after this point waits for the next call.
            result = new Dictionary<NamedIdKey, int>(ProcessIds);
            ProcessIds.Clear();
        }
        finally
        {
            Monitor.Exit(SyncRoot);
        }

        return result;
    }

    private void PrepareWatcher()
    {
        watcher = new ManagementEventWatcher();
        watcher.Scope = scope;
        // With a one-second timeout WaitForNextEvent throws Timedout each second, letting the loop
        // check IsStopRequested.
        watcher.Options.Timeout = new TimeSpan(0, 0, 1);

        EventQuery query = new EventQuery(@"select * from __instanceoperationevent within 0 where targetinstance isa 'Win32_Process' and targetinstance.Name = 'rmiregistry.exe'");
        EventQuery queryFallback = new EventQuery(@"select * from __instanceoperationevent within 1 where targetinstance isa 'Win32_Process' and targetinstance.Name = 'rmiregistry.exe'");

        // Picks the query by whether the Microsoft_SQLServerAgentJobsActivity class exists in the
        // scope: found gives a polling interval of 0, NotFound gives 1.
        useFallback = !CheckClass(scope, new ManagementPath(@"Microsoft_SQLServerAgentJobsActivity"));

        if (useFallback)
        {
            watcher.Query = queryFallback;
            Tracer.TraceFormatInfo("ServerMonitor: using fallback WMI query on {0}", serverName);
        }
        else
        {
            watcher.Query = query;
        }
    }

    protected override void ThreadImpl()
    {
        Tracer.TraceFormatInfo("ServerMonitor: ThreadImpl on {0}", serverName);

        try
        {
            PrepareWatcher();

            while (!IsStopRequested)
            {
                ManagementBaseObject watchEvent = null;

                try
                {
                    watchEvent = watcher.WaitForNextEvent();
                    statusReceived = true;
                }
                catch (ManagementException ex)
                {
                    // A timeout is expected and still counts as an answer from the server.
                    if (ex.ErrorCode == ManagementStatus.Timedout)
                    {
                        statusReceived = true;
                        continue;
                    }
                    else
                    {
                        throw;
                    }
                }

                KeyValuePair<NamedIdKey, int> process;
                process = GetFromEvent(watchEvent);

                Tracer.TraceFormatInfo("ServerMonitor: storing process {0} {1} {2} on {3}", process.Key.GetName(), process.Key.GetId(), process.Value, serverName);

                IDictionary<NamedIdKey, int> SyncRoot;
                Monitor.Enter(SyncRoot = ProcessIds);
                try
                {
                    // Indexer assignment makes a repeated event for the same key overwrite the
                    // entry rather than throw.
                    ProcessIds[process.Key] = process.Value;
                }
                finally
                {
                    Monitor.Exit(SyncRoot);
                }
            }
        }
        catch (Exception ex)
        {
            // Saved for caller threads; leaving the loop here ends the watch.
            watchException = ex;
            Tracer.TraceFormatInfo("ServerMonitor: ThreadImpl failed  on {0}: {1}", serverName, ex);
        }
        finally
        {
            // watcher is null when PrepareWatcher failed before creating it.
            if (watcher != null)
            {
                watcher.Stop();
                watcher.Dispose();
            }

            statusReceived = false;
        }
    }

    private KeyValuePair<NamedIdKey, int> GetFromEvent(ManagementBaseObject watchEvent)
    {
        // The process is the embedded TargetInstance object; the casts require ProcessId to be a
        // uint and CommandLine a string or null.
        ManagementBaseObject instance = (ManagementBaseObject)watchEvent.Properties["TargetInstance"].Value;

        uint pid = (uint)instance.Properties["ProcessId"].Value;
        string cmdLine = (string)instance.Properties["CommandLine"].Value;
        return new KeyValuePair<NamedIdKey, int>(new NamedIdKey(pid, cmdLine), -1);
    }

    private KeyValuePair<NamedIdKey, int> GetFromFallback(ManagementBaseObject watchEvent)
    {
        uint pid = (uint)watchEvent.Properties["ProcessId"].Value;
        string cmdLine = (string)watchEvent.Properties["CommandLine"].Value;

        int launchTime = -1;
        try
        {
            launchTime = (int)((uint)watchEvent.GetPropertyValue("LaunchTime"));
        }
        catch (Exception ex)
        {
            Tracer.TraceFormatInfo("GetFromFallback: {0} {1}", serverName, ex.Message);
        }

        return new KeyValuePair<NamedIdKey, int>(new NamedIdKey(pid, cmdLine), launchTime);
    }

    /// <summary>
    /// Probes the class by binding it and reading its path: NotFound gives false, any other
    /// ManagementException propagates to ThreadImpl.
    /// </summary>
    private bool CheckClass(ManagementScope scope, ManagementPath pt)
    {
        try
        {
            using (ManagementClass mc = new ManagementClass(scope, pt, null))
            {
                string s = mc.ClassPath.ToString();
            }
        }
        catch (ManagementException ex)
        {
            if (ex.ErrorCode == ManagementStatus.NotFound)
                return false;
            else
                throw;
        }

        return true;
    }
}
