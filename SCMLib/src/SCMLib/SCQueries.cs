namespace SCMLib
{
    /// <summary>
    /// SQL of the change database (SQL Server) and the names of its parameters; values always
    /// travel as parameters.
    /// </summary>
    public static class SCQueries
    {
        public const string SCC_EVENTS_pnxEventType = "@nxEventType";
        public const string SCC_EVENTS_pnxEventID = "@nxEventID";
        public const string SCC_EVENTS_pvcHaspId = "@vcHaspId";
        public const string SCC_EVENTS_pdtEventTime = "@dtEventTime";
        public const string SCC_EVENTS_fnxJobStatus = "@nxJobStatus";
        public const string SCC_EVENTS_pvcServerName = "@vcServerName";

        public const string SCC_CHANGELIST_pnxRecordID = "@nxChangeRecordID";
        public const string SCC_CHANGELIST_pvcObjectPath = "@vcObjectPath";
        public const string SCC_CHANGELIST_pvcObjectType = "@vcObjectType";
        public const string SCC_CHANGELIST_pnxChangeType = "@nxChangeType";
        public const string SCC_CHANGELIST_pvcChangedBy = "@vcChangedBy";
        public const string SCC_CHANGELIST_pvcDomainController = "@vcDomainController";
        public const string SCC_CHANGELIST_pdtWhenChanged = "@dtWhenChanged";

        public const string SC_SCC_CHANGELIST_pnxRecordID = "@nxRecordID";
        public const string SC_SCC_CHANGELIST_pvcPropertyName = "@vcPropertyName";
        public const string SC_SCC_CHANGELIST_pvcAdditionalInfo = "@vcAdditionalInfo";
        public const string SC_SCC_CHANGELIST_pvcOldValue = "@vcOldValue";
        public const string SC_SCC_CHANGELIST_pvcNewValue = "@vcNewValue";
        public const string SC_SCC_CHANGELIST_fnbMultivalued = "@nbMultivalued";

        public const string SC_SCC_EVENT_fnxDaysForLogClearing = "@dtClearBefore";
        public const string SC_SCC_EVENT_numRowsRemoved = "@numRowsRemoved";

        public const string SQL_JOBS_JOB_ID = "@vcJobID";
        public const string SQL_JOBS_NAME = "@vcJobName";
        public const string SQL_JOBSTEPS_STEP_NAME = "@vcStepName";
        public const string SQL_JOBSTEPS_STEP_ID = "@nxStepID";

        /// <summary>A run of the collection: one row of SCC_Events; its id comes back in @nxRecordID.</summary>
        public const string CREATE_NEW_RECORD_FOR_SCC_EVENTS =
            "INSERT INTO SCC_Events (EventType, HaspId, EventTime, JobStatus, ServerName) " +
            "VALUES (@nxEventType, @vcHaspId, @dtEventTime, @nxJobStatus, @vcServerName); " +
            "SET @nxRecordID = SCOPE_IDENTITY();";

        /// <summary>A changed object of a run; its id comes back in @nxChangeRecordID.</summary>
        public const string INSERT_INFO_ABOUT_CHANGE_FOR_SCMDB =
            "INSERT INTO SCC_ChangeList (EventType, EventID, ObjectPath, ObjectType, ChangeType, ChangedBy, DomainController, WhenChanged) " +
            "VALUES (@nxEventType, @nxEventID, @vcObjectPath, @vcObjectType, @nxChangeType, @vcChangedBy, @vcDomainController, @dtWhenChanged); " +
            "SET @nxChangeRecordID = SCOPE_IDENTITY();";

        /// <summary>A changed property of a changed object.</summary>
        public const string INSERT_INFO_ABOUT_CHANGE_DETAILS_FOR_SCMDB =
            "INSERT INTO SCC_ChangeLogDetails (RecordID, PropertyName, AdditionalInfo, OldValue, NewValue, Multivalued) " +
            "VALUES (@nxRecordID, @vcPropertyName, @vcAdditionalInfo, @vcOldValue, @vcNewValue, @nbMultivalued);";

        /// <summary>Stored procedure removing a server's runs older than @dtClearBefore, at most @numRowsRemoved.</summary>
        public const string SCC_SCAN_REMOVE_OLD_EVENTS = "SCC_RemoveOldEvents";

        /// <summary>Job-log text of the start of a database update ({0}: the database).</summary>
        public const string MSG_ID_DO_INSERT_INFO_PROCEDURE = "Updating the structure of the database {0}";

        /// <summary>Statement closing a database update ({0}: event type, {1}: settings path).</summary>
        public const string MSG_ID_FINISH_PROCEEDING_INFO_INSTRUCTION = "PRINT 'The database structure is up to date (event type {0}, settings {1})'";
    }
}
