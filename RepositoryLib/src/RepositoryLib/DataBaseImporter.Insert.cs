/*
 * The flushing half of DataBaseImporter: insertDun writes one batch of staged rows to SQL Server in
 * one transaction. The staging tables go to the tables of the same name (mandetail, eventdata)
 * through SqlBulkCopy, in key order (_keyColumns), then the file and last-record rows go through
 * evt_file_add and rec_fileref_add. A deadlock victim's transaction is rolled back and the whole
 * batch is sent again, up to DeadLockErrorCount attempts; any other error rolls back and is thrown.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;

namespace RepositoryLib
{
    public sealed partial class DataBaseImporter
    {
        /// <summary>
        /// SQL Server's error number for a transaction chosen as a deadlock victim.
        /// </summary>
        private const int SqlDeadlockErrorNumber = 1205;

        private void insertDun()
        {
            int attempt = 0;
            while (true)
            {
                attempt++;
                SqlTransaction myTrans = _sqlConnection.BeginTransaction();
                try
                {
                    foreach (DataTable table in _allTables)
                    {
                        bulkCopy(table, myTrans);
                    }

                    insertevt_file_add(myTrans);
                    insertrec_fileref_add(myTrans);

                    myTrans.Commit();
                    return;
                }
                catch (SqlException ex)
                {
                    rollback(myTrans);
                    if (!isDeadlock(ex) || attempt >= _deadlockErrCount)
                    {
                        throw;
                    }
                    Trace.TraceWarning("Deadlock while importing a batch, attempt {0} of {1}; sending it again.", attempt, _deadlockErrCount);
                }
                catch
                {
                    rollback(myTrans);
                    throw;
                }
                finally
                {
                    myTrans.Dispose();
                }
            }
        }

        /// <summary>
        /// Sends every row of the table, ordered by the key columns, to the server table of the
        /// same name; columns are mapped by name.
        /// </summary>
        private void bulkCopy(DataTable table, SqlTransaction myTrans)
        {
            DataRow[] rows = table.Select(string.Empty, string.Join(", ", _keyColumns));
            if (rows.Length == 0)
            {
                return;
            }

            using (SqlBulkCopy bulk = new SqlBulkCopy(_sqlConnection, SqlBulkCopyOptions.Default, myTrans))
            {
                bulk.DestinationTableName = table.TableName;
                bulk.BulkCopyTimeout = _cmdTimeout;
                foreach (DataColumn column in table.Columns)
                {
                    bulk.ColumnMappings.Add(column.ColumnName, column.ColumnName);
                }
                bulk.WriteToServer(rows);
            }
        }

        private static bool isDeadlock(SqlException ex)
        {
            foreach (SqlError error in ex.Errors)
            {
                if (error.Number == SqlDeadlockErrorNumber)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Rolls back after a failure; a rollback that fails itself (the server already ended the
        /// transaction, as it does for a deadlock victim) is only traced, so the first error is the
        /// one the caller sees.
        /// </summary>
        private static void rollback(SqlTransaction myTrans)
        {
            try
            {
                myTrans.Rollback();
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Rollback failed: {0}", ex.Message);
            }
        }
    }
}
