/*
 * Supplies file-access events from audit log files, one FileEvent per Read. On first use, through
 * Read or the WinLog getter, TryFirst scans the log to detect which audit format it has. It then
 * rewinds the reader and wraps it as a line conveyer. Each Read parses lines with the parser for
 * that format and returns the first line that is a valid event with a valid object type, or null
 * at the end of input. Reset and Close only clear the first-use flag, so the next access runs
 * detection again.
 */
using System.Collections.Generic;
using SCMLib.EventAnalysis.ObjectAccess;
using SCMLib.EventAnalysis.Streams;
using SCMLib.ServerAnalysis;

namespace SCMLib.EventAnalysis
{
    public class FileEventReader : InputConveyer<FileEvent>
    {
        private InputConveyer<string> input;
        private WinLog eventLog;
        private BaseNode logNode;
        private AdevtReader adevtReader;
        private bool firstNext;

        public FileEventReader(AdevtReader ar, BaseNode logNode)
        {
            this.adevtReader = ar;
            this.logNode = logNode;
        }

        /// <summary>
        /// Reading this property triggers detection; a value set before first use is overwritten by
        /// TryFirst.
        /// </summary>
        public WinLog WinLog
        {
            get
            {
                TryFirst();
                return eventLog;
            }
            set { this.eventLog = value; }
        }

        private void TryFirst()
        {
            if (!firstNext)
            {
                eventLog = DetermineWinLogType(adevtReader);
                input = new ReaderToConveyer<string>(adevtReader);
                firstNext = true;
            }
        }

        public FileEvent Read()
        {
            TryFirst();
            while (true)
            {
                string line = input.Read();
                OaEvent oaEvent = null;
                if (line == null)
                {
                    return null;
                }
                else if (eventLog == WinLog.W2K)
                {
                    oaEvent = new FileAccessEventParser();
                }
                else if (eventLog == WinLog.W2K3)
                {
                    oaEvent = new FileAccessParser();
                }
                else if (eventLog == WinLog.W2K8)
                {
                    oaEvent = new SecurityEventParser();
                }
                else
                {
                    // With an Unknown format every line is skipped, so Read runs through the input
                    // and returns null.
                    continue;
                }
                oaEvent.SetLine(line);
                if (oaEvent.isValidEvent())
                {
                    FileEvent fileEvent = new FileEvent(logNode, oaEvent);
                    if (fileEvent.ValidObjectType())
                    {
                        return fileEvent;
                    }
                }
            }
        }

        /// <summary>
        /// Only the flag is cleared; the next Read repeats detection, which ends with ar.Reset(),
        /// and builds a new conveyer.
        /// </summary>
        public void Reset()
        {
            firstNext = false;
        }

        public void Close()
        {
            this.firstNext = false;
        }

        /// <summary>
        /// The first decisive line sets the format. Event 560 gives W2K3 when it has a Logon GUID
        /// and W2K when it does not. Event 567 gives W2K3, and 4670, 4663 or 4659 give W2K8. Other
        /// ids keep the scan going, and with no decisive line the result is Unknown. Each line must
        /// parse with an EID entry, or the indexer throws.
        /// </summary>
        private WinLog DetermineWinLogType(AdevtReader ar)
        {
            AdevtParser parser = new AdevtParser();
            WinLog result = WinLog.Unknown;
            foreach (string line in ar)
            {
                Dictionary<string, string> dictionary = parser.ParseAdevt(line);
                if (dictionary["EID"] == "560")
                {
                    if (!dictionary.ContainsKey("Logon GUID"))
                    {
                        result = WinLog.W2K;
                        break;
                    }
                    result = WinLog.W2K3;
                    break;
                }
                else if (dictionary["EID"] == "567")
                {
                    result = WinLog.W2K3;
                    break;
                }
                if (dictionary["EID"] != "401")
                {
                    if (dictionary["EID"] == "4670" || dictionary["EID"] == "4663" || dictionary["EID"] == "4659")
                    {
                        result = WinLog.W2K8;
                        break;
                    }
                }
            }
            // The scan has consumed lines, so the reader is rewound before Read takes its input
            // from it.
            ar.Reset();
            return result;
        }
    }
}
