/*
 * Gathers an agent's collected state into a result on local disk: SaveSnapshotLocally has
 * WMINotifier create and save a snapshot, moves leftover .EVT files from the share folder into the
 * first server's folder under the save path, builds the report, saves the snapshot and notifier
 * state as a changes file, zips it, and writes an XML result descriptor naming the archive and the
 * first dump. CheckAndSetAuditToRegistry separately sets registry auditing for one server.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Collections.Generic;

namespace SCMLib.AgentSide
{

    public  class agentCodeClass
    {
        public const string EllaVanEventCollectorShareFolder = "NWAgentShare";
        /// <summary>
        /// Composite format for a UNC path on the admin$ share of host {0}, with {1} below it.
        /// </summary>
        public const string EllaVanAgentShareMask = @"\\{0}\admin$\{1}";

        private string mx;

        public agentCodeClass()
        {
        }

        /// <summary>
        /// RegistryAuditing takes a list of servers, so the single server is wrapped in one before
        /// auditing its System and Application event log service keys.
        /// </summary>
        public void CheckAndSetAuditToRegistry(string server)
        {
            //To get the audit properly, it is necessary to set usual eventvwr regkeys
            List<string> servers = new List<string>();
            servers.Add(server);

            new RegistryAuditing(servers).CheckAndSetRegistryAudit(server,
                new List<string>(new string[] { @"SYSTEM\CurrentControlSet\Services\Eventlog\System", @"SYSTEM\CurrentControlSet\Services\Eventlog\Application" }));
        }

        public void MoveAlreadyCollectedADVEVT(string destLocalFolder)
        {
            // Three GetParent steps climb from the assembly file: C:\A\B\C\x.dll gives C:\A\B\C,
            // then C:\A\B, then C:\A, which is where the share folder is looked for; if it is
            // absent nothing happens.
            string scmagentpath = Directory.GetParent(Directory.GetParent(Directory.GetParent(Assembly.GetExecutingAssembly().Location).ToString()).ToString()).ToString();
            string sharePath = Path.Combine(scmagentpath, agentCodeClass.EllaVanEventCollectorShareFolder);
            if (!Directory.Exists(sharePath))
                return;

            string[] directorys = Directory.GetDirectories(sharePath);
            string[] files = null;
            // Only subdirectories are processed: each is emptied, with .EVT files (matched
            // case-insensitively) moving into destLocalFolder under their own name and all other
            // files being deleted, and is then removed recursively.
            foreach (string directory in directorys)
            {
                files = Directory.GetFiles(directory);
                if (files.Length > 0)
                {
                    foreach (string file in files)
                    {
                        if (file.EndsWith(".EVT", StringComparison.OrdinalIgnoreCase))
                        {
                            File.Move(file, Path.Combine(destLocalFolder, Path.GetFileName(file)));
                        }
                        else
                        {
                            File.Delete(file);    
                        }
                    }
                }
                Directory.Delete(directory, true);
                Trace.TraceInformation("Remote server shared audit log directory with EVT file {0} was deleted (files were moved).", directory);
            }
        }

        public void SaveSnapshotLocally(CTaskInfo ti)
        {
            try
            {
                //Snapshot
                var notifier = new WMINotifier();
                var dsnap = notifier.CreateAndSaveSnapshot(ti);
                    
                string eventDumpPath = string.Empty;
                // Only the first dump path is reported; with none, DumpInternalName ends up empty.
                if (dsnap != null && dsnap.lstPathDumps != null && dsnap.lstPathDumps.Count > 0)
                {
                    eventDumpPath = dsnap.lstPathDumps[0];
                }

                string pathTempDir = Path.Combine(ti.strLocalSavePath, EllaVanProductInfo.EllaVanTempFolder); //in a single tempdir
                //then per sever
                string pathAgentEventLogDir = Path.Combine(ti.strLocalSavePath, ti.ServerList[0]);
                //and EVTshared foldered
                MoveAlreadyCollectedADVEVT(pathAgentEventLogDir);

                notifier.BuildReport(dsnap, ti);

                //archieve
                var objSessionManager = new sessioninterfaces.ChangesManager.ChangesManager(ti.strLocalSavePath, sessioninterfaces.eSessionProvider.SCUDProvider);
                string pathChangesFile = objSessionManager.SaveChanges<SCMAgentReturnClass>((new SCMAgentReturnClass(new WMISnapshotLite(dsnap.lstPathDumps, dsnap.snapErrors), notifier.m_fsc)), pathTempDir);

                var strchanges_zip = pathChangesFile + ".zip";
                sessioninterfaces.ChangesManager.ChangesManager.Compess(pathChangesFile, strchanges_zip);


                var objResult = new SCMAgentResultInfo();
                objResult.ServerName = ti.ServerList[0];
                objResult.ArchiveName =  Path.GetFileName(strchanges_zip);
                objResult.DumpInternalName = Path.GetFileName(eventDumpPath);
                if (notifier.m_fsc != null)
                {
                    // Init is true only while the first-snapshot time is still DateTime.MinValue.
                    objResult.Init = notifier.m_fsc.dt_First_Snapshot == DateTime.MinValue;
                }

                string resultInfoFileName = Path.Combine(ti.strLocalSavePath, EllaVanProductInfo.EllaVanResultFilename);

                EllaVanLib.XmlUtility.WriteToFile(EllaVanLib.XmlUtility.Obj2XmlStr(objResult), resultInfoFileName);
                Trace.TraceInformation("Snapshot and current state have been saved to {0} folder.", ti.strLocalSavePath);
            }
            catch(Exception ex)
            {
                Trace.TraceError("Exception during save snapshot or local result file|Msg: " + ex.ToString());
            }
        }

    }
}
