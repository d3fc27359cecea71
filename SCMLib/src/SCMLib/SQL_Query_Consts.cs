namespace SCMLib
{
    /// <summary>
    /// Names of the job log of the change database.
    /// </summary>
    public static class SQL_Query_Consts
    {
        /// <summary>Stored procedure adding a row to the job log; returns its id.</summary>
        public const string SQL_QUERY_INSERT_NEW_JOB_INFO_PROCEDURE = "SCC_InsertJobInfo";

        public const string SQL_REPORT_SUB_TYPE_START_EXECUTING = "Start executing";
    }
}
