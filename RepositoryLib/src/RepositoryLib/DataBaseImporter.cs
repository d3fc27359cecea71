/*
 * Reads compressed event-log files line by line, turns each parsed record that passes the optional
 * date filter into rows of two in-memory tables, and hands them to insertDun in batches of
 * BatchSize accepted records over one SQL Server connection. Callers add paths with AddLogPaths,
 * may set a date filter and a progress bar through pBar, then call Run. Run registers the server
 * through a stored procedure, loops over the files, flushes any partial batch and then purges old
 * records if configured. The staging tables, the per-file and per-record lists, the open reader
 * and the cancel flag are instance state shared by Run, its helpers and ClearAll. Setting bCancel
 * makes the next progress check throw, and Run then returns quietly after cleaning up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;

using EllaVanLib;

using RepositoryLib.languages;

namespace RepositoryLib
{
    public sealed partial class DataBaseImporter
    {
        /// <summary>
        /// Inclusive bounds of the date filter; they are read only while _useDateFilter is true,
        /// which SetDateFilter sets and UnSetDateFilter clears.
        /// </summary>
        private DateTime _beginDate = new DateTime();
        private DateTime _endDate = new DateTime();
        private bool _useDateFilter = false;

        /// <summary>
        /// Ordered, duplicate-free list of log file paths that Run imports; an empty list makes Run
        /// return before opening the connection.
        /// </summary>
        private List<string> _pathLst = new List<string>();

        /// <summary>
        /// One FileRow per distinct base file name and one EventRecordRow per file, holding its
        /// last record; ClearAll empties both after every batch flush and at the end of Run.
        /// </summary>
        private List<FileRow> _fileRows;
        private List<EventRecordRow> _eventRows;

        /// <summary>
        /// In-memory staging tables: one row per accepted record in _recordsTable and one row per
        /// insertion string in _stringsTable, linked by MasterIndex and MsgUID.
        /// </summary>
        private DataTable _recordsTable;
        private DataTable _stringsTable;

        /// <summary>
        /// _keyColumns names the pair that identifies a record across both tables; _allTables lets
        /// ClearAll empty every staging table in one loop.
        /// </summary>
        private string[] _keyColumns;
        private DataTable[] _allTables;

        private ProgressBarF _progBar;

        /// <summary>
        /// Lock object and flag behind bCancel; the pBar setter creates the lock and resets the
        /// flag, so without a progress bar the flag is read and written without locking.
        /// </summary>
        private Object _asyncMonitorObject;
        private bool _asyncCancelFlag;

        private int _processedCount = 0;

        /// <summary>
        /// Progress state for the current file: _progressSize is one percent of the stream length,
        /// _filesize the stream position at the last update and _currentPosition the number of
        /// steps shown.
        /// </summary>
        private long _progressSize = 0;
        private long _filesize = 0;
        private int _currentPosition = 0;

        /// <summary>
        /// Kept as fields rather than locals so the finally block in Run can close the file being
        /// read when an exception or a cancel interrupts the loop.
        /// </summary>
        CompressedFile _file;
        StreamReader _sr;

        private SqlConnection _sqlConnection;

        /// <summary>
        /// Count of accepted records in the current Run; it is also the next MsgUID, so MsgUIDs run
        /// 0, 1, 2 and so on across all files of one run.
        /// </summary>
        private int TotalRecords = 0;

        /// <summary>
        /// Defaults: a timeout of 900, batches of 4000 records and a deadlock error count of 5,
        /// each exposed through a public property.
        /// </summary>
        int _cmdTimeout = 900;
        int _batchSize = 4000;
        int _deadlockErrCount = 5;

        /// <summary>
        /// Purging runs only when _deleteOldRecords is true and _storeRecDays is not -1;
        /// _storeRecBlockSize is passed to the procedure as PackSize.
        /// </summary>
        bool _deleteOldRecords = false;
        int _storeRecDays = -1;
        int _storeRecBlockSize = 50000;

        /// <summary>
        /// Builds the empty staging tables and lists once, so every Run reuses the same schema.
        /// </summary>
        public DataBaseImporter()
        {
            builder();
        }

        public int BulkCopyTimeout
        {
            get { return _cmdTimeout; }
            set { _cmdTimeout = value; }
        }

        public int BatchSize
        {
            get { return _batchSize; }
            set { _batchSize = value; }
        }

        public int DeadLockErrorCount
        {
            get { return _deadlockErrCount; }
            set { _deadlockErrCount = value; }
        }

        public bool DeleteOldRecs
        {
            get { return _deleteOldRecords;}
            set { _deleteOldRecords = value;}
        }

        /// <summary>
        /// Number of days of records to keep when purging; the default of -1 turns purging off even
        /// when DeleteOldRecs is true.
        /// </summary>
        public int StoreRecDays
        {
            get { return _storeRecDays; }
            set { _storeRecDays = value; }
        }

        public int StoreRecBlockSize
        {
            get { return _storeRecBlockSize; }
            set { _storeRecBlockSize = value; }
        }


        /************* READONLY *************/

        public int TotalRecordsImported
        {
            // Accepted records of the last Run, reset at its start; after a cancel it still counts
            // the records read before the cancel, whether or not they reached the database.
            get { return TotalRecords; }
        }


        /// <summary>
        /// Appends each path in the given order, skipping and tracing any path already listed;
        /// List.Contains uses ordinal, case-sensitive equality, so paths differing only in case
        /// count as different.
        /// </summary>
        public void AddLogPaths(ICollection<string> log_paths)
        {
            foreach (string item in log_paths)
            {
                if (_pathLst.Contains(item))
                {
                    Trace.TraceInformation(RepositoryARes._7065b9602eb34151ad8ce65a9f07e4c3, item);
                }
                else
                {
                    _pathLst.Add(item);
                }
            }
        }

        public void ClearLogPaths()
        {
            _pathLst.Clear();
        }


        /// <summary>
        /// Returns the Unix epoch as a DateTime whose Kind is Unspecified.
        /// </summary>
        private static DateTime convertdatefromutc()
        {
            return new DateTime(1970, 1, 1);
        }

        /// <summary>
        /// Turns epoch seconds into a DateTime; for example 86400 seconds gives exactly one day
        /// after the epoch. A UInt32 reaches at most about 136 years past the epoch, so AddSeconds
        /// cannot overflow here.
        /// </summary>
        private static DateTime getdatefromutc(UInt32 sec)
        {
            DateTime tempDate = convertdatefromutc();

            return tempDate.AddSeconds(sec);
        }

        /// <summary>
        /// Turns the filter on with both bounds inclusive; they are compared directly with the
        /// epoch-based UTC write time, with no conversion of their Kind. Nothing checks that bDate
        /// precedes eDate, and if it does not, no record passes.
        /// </summary>
        public void SetDateFilter(DateTime bDate, DateTime eDate)
        {
            _beginDate = bDate;
            _endDate = eDate;

            _useDateFilter = true;
        }

        /// <summary>
        /// Turns the filter off but keeps the stored bounds.
        /// </summary>
        public void UnSetDateFilter()
        {
            _useDateFilter = false;
        }

        private void builder()
        {
            _recordsTable = new DataTable("mandetail");
            // CaseSensitive makes string comparisons inside the table, such as Select or Find,
            // distinguish case.
            _recordsTable.CaseSensitive = true;

            // Run fills these columns by name, so renaming one here means renaming it there too.
            _recordsTable.Columns.Add("MsgUID", System.Type.GetType("System.Int64"));
            _recordsTable.Columns.Add("MasterIndex", System.Type.GetType("System.Int64"));
            _recordsTable.Columns.Add("Computer", System.Type.GetType("System.String"));
            _recordsTable.Columns.Add("ServerName", System.Type.GetType("System.Int64"));
            _recordsTable.Columns.Add("DomainId", System.Type.GetType("System.Int64"));
            _recordsTable.Columns.Add("UserId", System.Type.GetType("System.Int64"));
            _recordsTable.Columns.Add("LogType", System.Type.GetType("System.String"));
            _recordsTable.Columns.Add("RecordNumber", System.Type.GetType("System.Int64"));
            _recordsTable.Columns.Add("n_ObjectClass", System.Type.GetType("System.String"));
            _recordsTable.Columns.Add("UserName", System.Type.GetType("System.String"));
            _recordsTable.Columns.Add("Domain", System.Type.GetType("System.String"));
            _recordsTable.Columns.Add("EvtType", System.Type.GetType("System.Int64"));
            _recordsTable.Columns.Add("EvtSource", System.Type.GetType("System.String"));
            _recordsTable.Columns.Add("EvtCode", System.Type.GetType("System.Int64"));
            _recordsTable.Columns.Add("EvtCategory", System.Type.GetType("System.String"));
            _recordsTable.Columns.Add("EvtWriteTime", System.Type.GetType("System.DateTime"));
            _recordsTable.Columns.Add("WriteTimeLocal", System.Type.GetType("System.DateTime"));

            _stringsTable = new DataTable("eventdata");
            _stringsTable.CaseSensitive = true;

            _stringsTable.Columns.Add("MsgUID", System.Type.GetType("System.Int64"));
            _stringsTable.Columns.Add("MasterIndex", System.Type.GetType("System.Int64"));
            _stringsTable.Columns.Add("StrIndex", System.Type.GetType("System.Int64"));
            _stringsTable.Columns.Add("Strings", System.Type.GetType("System.String"));

            _fileRows = new List<FileRow>();
            _eventRows = new List<EventRecordRow>();
  
            // MasterIndex is the server id from insertserver_info_add and MsgUID the running
            // record count; together they identify a record in both tables.
            _keyColumns = new string[] { "MasterIndex", "MsgUID" };
            _allTables = new System.Data.DataTable[] { _recordsTable, _stringsTable };
        }

        /// <summary>
        /// Empties the staging tables and lists between batches so memory stays bounded to one
        /// batch, then forces a full garbage collection and blocks until pending finalizers have
        /// run.
        /// </summary>
        private void ClearAll()
        {
            foreach (DataTable t in _allTables)
            {
                t.Rows.Clear();
            }

            _fileRows.Clear();
            _eventRows.Clear();

            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Calls server_info_add with this machine's name, the domain name from DefValues, the
        /// current UTC and local time and a null ReportID, and returns the ServerID output
        /// parameter. It needs _sqlConnection open and runs outside any transaction; the cast to
        /// int throws if the procedure leaves the output null.
        /// </summary>
        private int insertserver_info_add()
        {
            int rCode = 0;

            string insProc_ServerInfo = "server_info_add";

            using (SqlCommand cmd = new SqlCommand(insProc_ServerInfo, _sqlConnection))
            {
                cmd.CommandType = CommandType.StoredProcedure;

                        cmd.Parameters.Add(new SqlParameter("ServerName",
                            SqlDbType.NVarChar, 255));

                        cmd.Parameters.Add(new SqlParameter("Domain",
                            SqlDbType.NVarChar, 255));

                        cmd.Parameters.Add(new SqlParameter("DateCreated",
                            SqlDbType.DateTime));

                        cmd.Parameters.Add(new SqlParameter("DateCreatedLocal",
                            SqlDbType.DateTime));

                        cmd.Parameters.Add(new SqlParameter("ReportID",
                            SqlDbType.UniqueIdentifier));


                        cmd.Parameters["ServerName"].Value = System.Environment.MachineName;
                        cmd.Parameters["Domain"].Value = DefValues.DomainName;
                        cmd.Parameters["DateCreated"].Value = DateTime.UtcNow;
                        cmd.Parameters["DateCreatedLocal"].Value = DateTime.Now;
                        cmd.Parameters["ReportID"].Value = DBNull.Value;

                        cmd.Parameters.Add(new SqlParameter("ServerID",
                            SqlDbType.Int, 4));
                cmd.Parameters["ServerID"].Direction = ParameterDirection.Output;
                cmd.ExecuteNonQuery();

                rCode = (int)cmd.Parameters["ServerID"].Value;
            }

            return rCode;
        }

        /// <summary>
        /// Runs evt_file_add once per FileRow within the given transaction, reusing one command and
        /// refilling its parameters each time; changing the procedure's signature means changing
        /// both the parameter list and the assignments in the loop.
        /// </summary>
        private void insertevt_file_add(SqlTransaction myTrans)
        {
            string insProc_EventsAdd = "evt_file_add";

            using (SqlCommand cmd = new SqlCommand(insProc_EventsAdd, _sqlConnection, myTrans))
            {
                cmd.CommandType = CommandType.StoredProcedure;

                        cmd.Parameters.Add(new SqlParameter("n_FileName",
                            SqlDbType.NVarChar, 255));

                        cmd.Parameters.Add(new SqlParameter("n_FileType",
                            SqlDbType.NVarChar, 255));

                        cmd.Parameters.Add(new SqlParameter("n_FileEpoch",
                            SqlDbType.Int));

                        cmd.Parameters.Add(new SqlParameter("ServerId",
                            SqlDbType.Int));


                        cmd.Parameters.Add(new SqlParameter("n_EnabledCategoryMap",
                            SqlDbType.Int));

                        cmd.Parameters.Add(new SqlParameter("n_EnabledEventMap",
                            SqlDbType.Int));
                using (List<FileRow>.Enumerator pos = _fileRows.GetEnumerator())
                {
                    while (pos.MoveNext())
                    {
                        FileRow file = pos.Current;

                        cmd.Parameters["n_FileName"].Value = file.FileName;
                        cmd.Parameters["n_FileType"].Value = file.Description;
                        cmd.Parameters["n_FileEpoch"].Value = file.ImportedCount;
                        cmd.Parameters["ServerId"].Value = file.SkippedCount;

                        cmd.Parameters["n_EnabledCategoryMap"].Value = file.ErrorCount;
                        cmd.Parameters["n_EnabledEventMap"].Value = file.RetryCount;

                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Purges records through delete_old_change_recs with a cutoff of StoreRecDays days before
        /// now, converted to UTC, and PackSize set to StoreRecBlockSize; for example StoreRecDays
        /// 30 sends the moment 30 days ago, and 0 sends the current time. It runs outside any
        /// transaction.
        /// </summary>
        private void deleteoldrecs()
        {
            if (_deleteOldRecords == true && _storeRecDays != -1)
            {
                string deleteOldRecsProc = "delete_old_change_recs";

                using (SqlCommand cmd = new SqlCommand(deleteOldRecsProc, _sqlConnection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.Add(new SqlParameter("oltest",
                        SqlDbType.DateTime));

                    cmd.Parameters.Add(new SqlParameter("PackSize",
                        SqlDbType.Int));

                    cmd.Parameters["oltest"].Value = DateTime.Now.AddDays(-1 * _storeRecDays).ToUniversalTime();
                    cmd.Parameters["PackSize"].Value = _storeRecBlockSize;

                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Runs rec_fileref_add once per EventRecordRow within the given transaction, reusing one
        /// command and binding each row's fields to the parameters assigned in the loop.
        /// </summary>
        private void insertrec_fileref_add(SqlTransaction myTrans)
        {
            string insProc_EventsAdd = "rec_fileref_add";

            using (SqlCommand cmd = new SqlCommand(insProc_EventsAdd, _sqlConnection, myTrans))
            {
                cmd.CommandType = CommandType.StoredProcedure;

                        cmd.Parameters.Add(new SqlParameter("n_FileName",
                            SqlDbType.NVarChar, 140));

                        cmd.Parameters.Add(new SqlParameter("ServerId",
                            SqlDbType.Int));

                        cmd.Parameters.Add(new SqlParameter("FileSize",
                            SqlDbType.Int));

                        cmd.Parameters.Add(new SqlParameter("RecordsCount",
                            SqlDbType.Int));

                        cmd.Parameters.Add(new SqlParameter("c_ImportType",
                            SqlDbType.NVarChar, 100));

                        cmd.Parameters.Add(new SqlParameter("n_LastRec",
                            SqlDbType.Int));

                        cmd.Parameters.Add(new SqlParameter("n_FirstRecTime",
                            SqlDbType.Int));

                        cmd.Parameters.Add(new SqlParameter("DateCreated",
                            SqlDbType.DateTime));

                        cmd.Parameters.Add(new SqlParameter("DateCreatedLocal",
                            SqlDbType.DateTime));

                
                using (List<EventRecordRow>.Enumerator pos = _eventRows.GetEnumerator())
                {
                    while (pos.MoveNext())
                    {
                        EventRecordRow file = pos.Current;

                        cmd.Parameters["n_FileName"].Value = file.ComputerName;
                        cmd.Parameters["ServerId"].Value = file.EventTypeCode;
                        cmd.Parameters["FileSize"].Value = file.EventIdCode;
                        cmd.Parameters["RecordsCount"].Value = file.CategoryCode;
                        cmd.Parameters["c_ImportType"].Value = file.LogName;
                        cmd.Parameters["n_LastRec"].Value = file.RecordNumber;
                        cmd.Parameters["n_FirstRecTime"].Value = file.TimeWritten;
                        cmd.Parameters["DateCreated"].Value = file.TimeWrittenUtc;
                        cmd.Parameters["DateCreatedLocal"].Value = file.TimeWrittenLocal;

                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Imports every listed file over the given connection: opens it, registers the server,
        /// parses each line into staging rows, flushes every BatchSize accepted records and once
        /// more for a final partial batch, then purges old records if configured. The connection is
        /// disposed when the import ends, so the caller cannot reuse it. A cancel ends the method
        /// quietly; any other exception is rethrown, and the finally block still closes the current
        /// file and clears the staging state.
        /// </summary>
        public void Run(SqlConnection connection)
        {
            // Reset before the null check, so even a rejected call zeroes TotalRecordsImported.
            TotalRecords = 0;
            if (connection == null)
            {
                throw new ArgumentNullException();
            }
            _sqlConnection = connection;
            try
            {
                // With no paths the method returns before opening the connection, though the
                // finally block still runs ClearAll.
                if (_pathLst.Count == 0)
                {
                    Trace.TraceInformation("No log files to import.");
                    return;
                }

                // Progress is reported as a percentage of each file, which is why the bar maximum
                // is 100.
                if (_progBar != null)
                {
                    _progBar.ShowTitle(ResourceStrings.GetStringW());
                    _progBar.ShowProgress(0, string.Empty);

                    _progBar.max = 100;

                    _processedCount = 0;
                }

                // Everything, including the purge, runs inside this block, and leaving it disposes
                // the connection even on cancel or error.
                using (_sqlConnection)
                {
                    Trace.TraceInformation(RepositoryARes._42a1e72013a14b2693fc73e7a287267c);
                    _sqlConnection.Open();
                    Trace.TraceInformation(RepositoryARes._14a7864be6634fdc8d8a5e22e7b1f32c);

                    // Fetched once per Run; every row of this run carries it as MasterIndex.
                    int serverID = insertserver_info_add();
                    // Counts accepted records since the last flush; it is not reset per file, so
                    // one batch can span several files.
                    int thisBatchCount = 0;

                    // prevFileName and prevFile detect consecutive paths with the same parsed base
                    // name, and stats collects the last record of each file. Both are structs, so
                    // Add stores a copy and reusing them later leaves stored entries unchanged.
                    string prevFileName = string.Empty;

                    FileRow prevFile = new FileRow();
                    EventRecordRow stats = new EventRecordRow();

                    foreach (var f in _pathLst)
                    {
                        // Cancellation is checked only when a progress bar is set; without one,
                        // setting bCancel does not stop a running import.
                        if (_progBar != null)
                        {
                            checkThreadCancel();

                            _processedCount++;

                            _progBar.ShowTitle(string.Format(ResourceStrings.GetStringU(), _processedCount.ToString(), _pathLst.Count.ToString()));
                            _progBar.ShowProgress(0, ResourceStrings.GetStringY());
                        }

                        string fN, fT;
                        uint fC;
                        DateTime fE;
                        uint fS;
                        DateTime fP;

                        // Splits the file name into parts; fN names the file for its FileRow and
                        // fT is stored as LogType on every record of the file.
                        Repository.ParseEventFileName(Path.GetFileName(f), out fN, out fT, out fC, out fE, out fS, out fP);

                        // BeginUsing supplies the stream to read, and StopUsing, called after the
                        // reader is closed, releases the file.
                        _file = new CompressedFile(f);

                        _sr = new StreamReader(_file.BeginUsing());

                        if (_progBar != null)
                        {
                            _currentPosition = 0;
                            // One progress step per 1% of the stream: a 1,000,000-byte stream
                            // advances every 10,000 bytes, giving up to 100 steps. Under 100 bytes
                            // the step is 0 and every line advances the bar.
                            _progressSize = _sr.BaseStream.Length / 100;
                            _filesize = 0;

                            _progBar.ShowProgress(ResourceStrings.GetStringX());
                        }

                        // One resolver per file, used to turn each record's SID into an account
                        // name.
                        EllaVanLib.ADChangeSecure adcls = new EllaVanLib.ADChangeSecure();

                        // After the loop _rec holds the last line parsed, whether or not it passed
                        // the date filter, and stays null for an empty file.
                        EventLogRecord _rec = null;

                        while (!_sr.EndOfStream)
                        {
                            _rec = EventLogRecord.Parse(_sr.ReadLine());

                            if (_progBar != null)
                            {
                                checkThreadCancel();

                                // StreamReader reads ahead in blocks, so the base stream position
                                // moves in buffer-sized jumps and the bar may advance in bursts.
                                if (_sr.BaseStream.Position - _filesize >= _progressSize)
                                {
                                    _currentPosition++;

                                    _filesize = _sr.BaseStream.Position;

                                    _progBar.ShowProgress(_currentPosition);
                                }
                            }

                            
                            DateTime dt = getdatefromutc(_rec.TimeWritten);
                            // With the filter on, a record written exactly at _beginDate or at
                            // _endDate is kept.
                            if (!_useDateFilter || dt >= _beginDate && dt <= _endDate)
                            {
                                DataRow row = _recordsTable.NewRow();
                                // The running count before its increment, so the first accepted
                                // record gets 0; the string rows below reuse it to link back to
                                // this row.
                                row["MsgUID"] = TotalRecords;
                                row["MasterIndex"] = serverID;
                                row["Computer"] = _rec.Computer;

                                // ServerName stays null and DomainId and UserId are 0; only the
                                // name strings carry the resolved user and domain.
                                row["ServerName"] = DBNull.Value;
                                row["DomainId"] = 0;
                                row["UserId"] = 0;
                                row["LogType"] = fT;
                                row["RecordNumber"] = _rec.RecordNumber;
                                row["n_ObjectClass"] = _rec.Computer;

                                string UserName = string.Empty;
                                // Domain starts as the resource placeholder and changes only when
                                // the resolved name has a domain part.
                                string Domain = RepositoryARes._f788ee87e3ec41d7a2dba29de9082add;
                                string ldapDomain = string.Empty;
                                string ldapDC = string.Empty;
                                // Domain parameters are looked up again for every record from the
                                // current user's domain, and the SID is resolved against
                                // ldapDomain.
                                EllaVanLib.AD_Utils.GetDomainParameters(Environment.UserDomainName.ToString(), ref ldapDomain, ref ldapDC);
                                ldapDomain = ldapDomain.ToLower();
                                UserName = adcls.GetNameBySID(_rec.Sid, ldapDomain);

                                if (!string.IsNullOrEmpty(UserName))
                                {
                                    if (UserName.Contains(DefValues.DomainUserNameSeparator))
                                    {
                                        Domain = UserName.Split('\\')[0];
                                        UserName = UserName.Split('\\')[1];
                                    }
                                }
                                else
                                {
                                    UserName = RepositoryARes._f788ee87e3ec41d7a2dba29de9082add;
                                }

                                row["UserName"] = UserName;
                                row["Domain"] = Domain;

                                row["EvtType"] = _rec.EventType;
                                row["EvtSource"] = _rec.EventSource;
                                row["EvtCode"] = _rec.EventID;
                                row["EvtCategory"] = _rec.EventCategory;
                                row["EvtWriteTime"] = dt;
                                // dt has an unspecified Kind, which ToLocalTime treats as UTC, so
                                // this is the local equivalent of the UTC write time.
                                row["WriteTimeLocal"] = dt.ToLocalTime();
                                _recordsTable.Rows.Add(row);

                                // StrIndex numbers the insertion strings 0, 1, 2 and so on in
                                // their order within the record.
                                int ii = 0;

                                foreach (string ss in _rec.Strings)
                                {
                                    DataRow rowStr = _stringsTable.NewRow();

                                    rowStr["MsgUID"] = TotalRecords;
                                    rowStr["MasterIndex"] = serverID;
                                    rowStr["StrIndex"] = ii++;

                                    string strAux = string.Empty;
                                    strAux = ss;

                                    // Strings of 4000 characters or more keep their first 3995
                                    // characters plus a space and ###, so a 5000-character string
                                    // becomes 3999 characters. Null and shorter strings pass
                                    // unchanged.
                                    if (!string.IsNullOrEmpty(ss))
                                    {
                                        if (ss.Length >= 4000)
                                        {
                                            strAux = ss.Remove(3995) + " ###";
                                        }
                                    }

                                    rowStr["Strings"] = strAux;

                                    _stringsTable.Rows.Add(rowStr);
                                }

                                // Only accepted records count towards the batch and the total.
                                thisBatchCount++;
                                TotalRecords++;

                            }

                            // Checked after every line, including filtered ones, so the flush
                            // happens right after the record that fills the batch. ClearAll then
                            // also empties _fileRows and _eventRows.
                            if (thisBatchCount == _batchSize)
                            {
                                if (_progBar != null)
                                {
                                    checkThreadCancel();
                                    _progBar.ShowProgress(ResourceStrings.GetStringV());
                                }
                                insertDun();
                                ClearAll();
                                thisBatchCount = 0;
                                if (_progBar != null)
                                {
                                    _progBar.ShowProgress(ResourceStrings.GetStringX());
                                }
                            }

                        }

                        // The reader is closed before StopUsing releases the underlying file.
                        _sr.Close();

                        _file.StopUsing();

                        // A FileRow is added only when the parsed name differs from the previous
                        // file's, and Contains compares every field, so an entry still present
                        // since the last flush is not added twice.
                        if (prevFileName.CompareTo(fN) != 0)
                        {
                            prevFile.FileName = fN;
                            prevFile.Description = string.Empty;
                            prevFile.ImportedCount = 0;
                            prevFile.SkippedCount = serverID;
                            prevFile.ErrorCount = 0;
                            prevFile.RetryCount = 0;

                            if (!_fileRows.Contains(prevFile))
                            {
                                _fileRows.Add(prevFile);
                            }
                        }

                        prevFileName = fN;

                        // Stores the file's last parsed line, with the registered server's id, and
                        // the other codes, payload and signature fields fixed at zero, as that
                        // file's EventRecordRow.
                        if (_rec != null)
                        {
                            DateTime longTimeCreate = getdatefromutc(_rec.TimeWritten);

                            stats.ComputerName = _rec.Computer;
                            stats.EventTypeCode = serverID;
                            stats.EventIdCode = 0;
                            stats.CategoryCode = 0;
                            stats.LogName = fT;
                            stats.RecordNumber = _rec.RecordNumber;
                            stats.TimeWritten = _rec.TimeWritten;
                            stats.TimeWrittenUtc = longTimeCreate;
                            stats.TimeWrittenLocal = longTimeCreate.ToLocalTime();
                            stats.Payload = new byte[] { 0x00 };
                            stats.PayloadLength = 0;
                            stats.Signature = new byte[] { 0x00 };
                            stats.SignatureLength = 0;
                            stats.SequenceNo = 0;

                            if (!_eventRows.Contains(stats))
                            {
                                _eventRows.Add(stats);
                            }
                        }
                    }

                    // Flushes the accepted records that did not fill a whole batch, and the file
                    // and last-record rows added after a batch that ended exactly with the last
                    // file's records; if there are none, no flush runs.
                    if (thisBatchCount != 0 || _fileRows.Count != 0 || _eventRows.Count != 0)
                    {
                        if (_progBar != null)
                        {
                            checkThreadCancel();
                            _progBar.ShowTitle(ResourceStrings.GetStringV());
                        }
                        insertDun();
                    }

                    // Runs only after every batch has been flushed, and never after a cancel,
                    // because the cancel throws before this point.
                    deleteoldrecs();
                }
            }
            catch (Exception ex)
            {
                // Decided by the flag rather than the exception type, so any error thrown while
                // bCancel is set is swallowed as well.
                if (!bCancel)
                {
                    throw ex;
                }
            }
            finally
            {
                // Closes the reader and file left open by an interrupted loop, then empties the
                // staging state so the next Run starts clean.
                if (_sr != null)
                {
                    _sr.Close();
                }

                if (_file != null)
                {
                    _file.StopUsing();
                }

                ClearAll();
            }
        }

        /// <summary>
        /// Setting a progress bar also resets the cancel flag and creates the lock bCancel uses, so
        /// assign it before each import that should be cancellable.
        /// </summary>
        public EllaVanLib.ProgressBarF pBar
        {
            get
            {
                return this._progBar;
            }
            set
            {
                this._asyncCancelFlag = false;
                this._asyncMonitorObject = new Object();
                this._progBar = value;
            }
        }

        /// <summary>
        /// Cancel flag, read and written under the lock once pBar has been set; another thread sets
        /// it to stop a running import at the next check.
        /// </summary>
        public bool bCancel
        {
            get
            {
                if (_asyncMonitorObject != null)
                {
                    lock (_asyncMonitorObject)
                    {
                        return _asyncCancelFlag;
                    }
                }
                else
                {
                    return _asyncCancelFlag;
                }
            }
            set
            {
                if (_asyncMonitorObject != null)
                {
                    lock (_asyncMonitorObject)
                    {
                        _asyncCancelFlag = value;
                    }
                }
                _asyncCancelFlag = value;
            }
        }

        /// <summary>
        /// Traces a warning and throws a plain Exception once bCancel is set; Run's catch
        /// recognises the cancel only by reading bCancel again.
        /// </summary>
        private void checkThreadCancel()
        {
            if (bCancel)
            {
                Trace.TraceWarning(RepositoryARes._d6b25f79d3a04e3ab9c23259e6f5bdd8);
                throw new Exception();
            }
        }

        /// <summary>
        /// Value type holding the last record seen in a file; Run fills it and rec_fileref_add
        /// reads its fields.
        /// </summary>
        private struct EventRecordRow
        {
            public string ComputerName;
            public int EventTypeCode;
            public int EventIdCode;
            public int CategoryCode;
            public string LogName;
            public uint RecordNumber;
            public uint TimeWritten;
            public DateTime TimeWrittenUtc;
            public DateTime TimeWrittenLocal;
            public byte[] Payload;
            public int PayloadLength;
            public byte[] Signature;
            public int SignatureLength;
            public int SequenceNo;
        }

        /// <summary>
        /// Value type holding one entry per imported file name; Run fills it and evt_file_add reads
        /// its fields.
        /// </summary>
        private struct FileRow
        {
            public string FileName;
            public string Description;
            public int ImportedCount;
            public int SkippedCount;
            public int ErrorCount;
            public int RetryCount;
        }
    
    }
}
