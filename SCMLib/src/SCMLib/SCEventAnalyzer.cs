/*
 * Attributes recorded changes to the accounts that made them by scanning saved event logs.
 * AddInformation unpacks each compressed log, and ProcessEventLog parses it line by line into
 * entries. ProcessLogEntry matches each entry against every change, and WhoWhen records the domain
 * user, the SID and the latest time. A second pass then reconciles each change's and detail's time
 * with its WhenChanged text, fills empty users and sorts the details. The optional progress bar
 * drives both progress display and cancellation.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.IO;
using System.Diagnostics;

namespace SCMLib
{
    public class SCEventAnalyzer{
       
        DateTime m_Started;
        DateTime m_Stopped;

        public EllaVanLib.ProgressBarF pbar;
        String _SCMAssemblyName = "SCM";

        public SCEventAnalyzer(DateTime snap1, DateTime snap2 ){
            m_Started = snap1;
            m_Stopped = snap2 ;
        }

        /// <summary>
        /// Throws only when a progress bar is attached and its cancel flag is set; the exception
        /// escapes AddInformation and ends the whole run.
        /// </summary>
        void CheckCancel()
        {
            if (this.pbar == null)
            {
                return  ;
            }
            if (this.pbar.doCancel)
            {
                throw new ApplicationException(_SCMAssemblyName);
            }
            
        }


       
        /// <summary>
        /// Processes all saved logs and fills in the fschanges object with who made the change 
        /// </summary>
        /// <param name="fschanges"></param>
        /// <param name="elnames"></param>
        public void AddInformation(EllaVanLib.DataBase.SC.SCChanges fschanges , List <string> elnames)
        {



            int i = 0;
            int iPart = 1;

            if (this.pbar != null)
            {
                this.pbar.current = 0;
                this.pbar.min = 0;
                this.pbar.max = elnames.Count  ;
                if (this.pbar.max < 1)
                {
                    pbar.max = 1;
                }
                i = pbar.current;
                // Progress is shown every iPart files and on the last one; for example, 250 logs
                // give iPart 2, and 50 logs give 0, which is raised to 1, so every file is shown.
                iPart = pbar.max / 100;

                if (iPart < 1)
                {
                    iPart = 1;
                }
            }
           
            foreach(string s in elnames)
            {
                if (this.pbar != null)
                {
                    this.CheckCancel();
                    i = i + 1;
                    if ((i % iPart == 0) | (i == pbar.max))
                    {
                        pbar.ShowProgress(i, String.Format(Res.str("ProgressTextOf"),
                            i.ToString(), pbar.max.ToString()));
                    }
                }
                RepositoryLib.CompressedFile cf = new RepositoryLib.CompressedFile(s);
                // BeginUsing yields the path of a readable copy of the log, which must be released
                // with StopUsing once parsing is done.
                string s2 = cf.BeginUsing();
                this.ProcessEventLog(fschanges, s2);
                cf.StopUsing();

                
            }

            if (this.pbar != null)
            {
                pbar.ShowProgress(Res.str("progressfinished"));
            }
            
            // parse the datetime of the file event with the data of the registry keys 
            foreach (EllaVanLib.DataBase.SC.SCChangeElem ch_elem in fschanges.changes)
            {
                this.CheckCancel();
                // A result of DateTime.MinValue is treated as unparsable and ignored; otherwise
                // the later of the parsed time and the time set from the logs is kept.
                DateTime dt = EllaVanLib.Repository_Utils.ParseDateTime(ch_elem.WhenChanged);
                if (dt != DateTime.MinValue)                    
                {
                    if ((ch_elem.when == DateTime.MinValue) || (dt > ch_elem.when))
                    {
                        ch_elem.when = dt;
                    }
                }                
                
                foreach (EllaVanLib.DataBase.SC.SCChangeDetails det in  ch_elem.arrDetails )
                {
                    dt = EllaVanLib.Repository_Utils.ParseDateTime(det.WhenChanged);
                    if (dt != DateTime.MinValue)
                    {
                        if ((det.when == DateTime.MinValue) || (dt > det.when))
                        {
                            det.when = dt;
                        }
                    }
                    if (String.IsNullOrEmpty(det.who))
                    {
                        det.who = "<none>" ;
                    }
                }
                //sort the changedetails by date
                SCChangeCompare ccomp = new SCChangeCompare();
                // Details are ordered by SCChangeCompare after their times have been settled.
                ch_elem.arrDetails.Sort(ccomp);
            }
        }
      
        /// <summary>
        /// Analyzes every event entry
        /// </summary>
        /// <param name="fschanges"></param>
        /// <param name="elname"></param>
         public void ProcessEventLog(EllaVanLib.DataBase.SC.SCChanges fschanges ,       string elname)
        {
            StreamReader tr = new StreamReader(elname, System.Text.UTF8Encoding.UTF8);
            String l ;
            while (true)
            {
                try
                {
                    l = tr.ReadLine();
                    if (l == null)
                    {
                        break;
                    }
                    // Blank lines are skipped; every other line is parsed into an ELEntry.
                    if (!String.IsNullOrEmpty(l))
                    {
                        ELEntry ele = new ELEntry(l);
                        this.ProcessLogEntry(fschanges, ele);
                    }
                }
                catch (IOException ioe)
                {
                    // An IOException stops reading this file.
                    Trace.TraceInformation(ioe.ToString());
                    break;
                }
                catch (Exception fe)
                {
                    // Any other failure, such as a line that ELEntry or matching cannot handle, is
                    // traced and the loop moves on to the next line.
                    Trace.TraceInformation(fe.ToString());

                }
            }
            tr.Close();
        }
       
        /// <summary>
        /// takes the eventlog and compares with the log entry 
        /// if there is a match then it tries to find who did when it happened and adds the information to the 
        /// collection
        /// </summary>
        /// <param name="SCChanges"></param>
        /// <param name="ele"></param>
        
        public void ProcessLogEntry(EllaVanLib.DataBase.SC.SCChanges SCChanges, ELEntry ele)
        {
            // Entries with a negative event id, machine accounts or the m_at flag set are dropped
            // before matching.
            if (ele.m_eventid < 0)
            {
                return;
            }

            if (ele.m_user.EndsWith("$")) // this is a machine account and those are not important
            {
                return;
            }
         
            if (ele.m_at)
            {
                return;
            }


            // One entry can be attributed to several changes, because every change that
            // CompareToObj accepts is updated.
            foreach (EllaVanLib.DataBase.SC.SCChangeElem ch_elem in SCChanges.changes)
            {
                if (ele.CompareToObj(ch_elem))
                {
                    WhoWhen(ch_elem, ele);
                }
            }
        }

       

        /// <summary>
        /// puts who was the cause of the accident
        /// </summary>
        public void WhoWhen(EllaVanLib.DataBase.SC.SCChangeElem ch_elem , ELEntry ele)
        {
            String who = string.Empty ;
            string who_sid = String.Empty;
            if (String.IsNullOrEmpty(ele.m_domain))
            {
                return;
            }


            if (!String.IsNullOrEmpty(ele.m_user ))
            {
                who = ele.m_domain + @"\"+ ele.m_user ;
                // A repeated user overwrites the earlier time, so the entry processed last wins,
                // while the change time only moves forward.
                ch_elem.hWhoChanged [who] = ele.m_dt ;
                if (ch_elem.when < ele.m_dt)
                {
                    ch_elem.when = ele.m_dt ;

                }
                // Only the first name seen for a SID is kept; later names for the same SID are
                // ignored.
                if ((!String.IsNullOrEmpty(ele.m_sid)) && (!String.IsNullOrEmpty(who)) && (!ch_elem.hWhoSidName.Contains(ele.m_sid)))
                {
                    ch_elem.hWhoSidName.Add(ele.m_sid , who);
                }
            }
            
           
        }


    

    }
}
