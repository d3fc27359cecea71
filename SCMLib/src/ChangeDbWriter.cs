/*
 * Writes scan results into the SCM database and keeps its schema up to date. InitializeDatabase
 * opens a connection, logs a start record through a stored procedure, runs the schema script file
 * as one batch and then logs completion. WriteChangeBatch first inserts an event row and takes its
 * identifier. It then walks the change enumerator, inserting one change-list row per change and
 * one detail row per property, and links each detail to the row id returned by the change insert.
 * Afterwards it removes old records when the registry settings allow it, and all these commands
 * share one connection and the timeout from GetCommandTimeout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.IO;
using System.Data;
using sessioninterfaces;
using SCMLib;
using EllaVanLib;
using EllaVanLib.DataBase.SC;

//обработчик записи результатов в базу SCM
internal sealed class ChangeDbWriter
{
    //таймаут на выполнение запроса (в секундах)
    private int timeOut = 0;
	/// <summary>
	/// Name of the schema script, which GetScriptsFileName resolves against the library directory.
	/// </summary>
	private static string scmDBSchemaFileName = FileCollectingConsts.EXECUTED_FILES_LIST_FOR_SCMDB_SCHEMA;

    //максимальные длины значений в столбцах
    private static int objectPathMaxLength = 1023;
    /// <summary>
    /// Column limits applied by GetMaxLengthString; longer text is cut to this many characters
    /// before it is sent.
    /// </summary>
    private static int objectTypeMaxLength = 254;
    private static int changedByMaxLength = 254;
    private static int domainControllerMaxLength = 254;
    private static int propertyNameMaxLength = 254;

    //конструктор
	public ChangeDbWriter()
	{
	}

    //таймаут на выполнение в секундах
    public int GetCommandTimeout()
    {
        // Applied to every command this class creates; in ADO.NET a timeout of 0 means the command
        // waits without limit.
        return timeOut;
    }

    //обновление структуры таблиц в БД на основании файла со скриптом
    internal void InitializeDatabase(string strServerName)
    {
		// The connection string comes from the registry entry for the given server, and an
		// unconfigured server throws before anything is opened. The using block closes the
		// connection when the script run ends or fails.
		using (SqlConnection connection = GetSCMsqlConnection(strServerName))
		{
			connection.Open();

			// The steps run in a fixed order: the start log record, the schema script read from
			// disk with Encoding.Default, then the finish record. If the script throws, the finish
			// record is not written. Single quotes in the database name are doubled so the name
			// can sit inside a SQL string literal in the formatted query.
			Tracer.TraceInfo(string.Format(SCMLib.Properties.Resources.STR_START_PROCCESSING_CONNECTION, connection.Database));

			//делаем запись в лог о начале обработки информации
			RunProcedureExecuteQueryFromFileList(connection, string.Format(SCQueries.MSG_ID_DO_INSERT_INFO_PROCEDURE, connection.Database.Replace("\'", "\'\'")));

			// Читаем скрипт
			string commandString = File.ReadAllText(GetScriptsFileName(), System.Text.Encoding.Default);

			// Запускаем на БД
			RunSimpleSqlQueryText(connection, commandString);

			//делаем запись в лог о завершении обработки информации
			RunSimpleSqlQueryText(connection, string.Format(SCQueries.MSG_ID_FINISH_PROCEEDING_INFO_INSTRUCTION, 8, FileCollectingConsts.OFFICE_REGISTRY_SETTING_PATH));
		}
	}

    //сохранение результатов сканирования в SCM базу
	internal void WriteChangeBatch(IEnumerator<SCChangeElem> arrChanges, int iChangeCount, DateTime dtJobStarted, string strServerName, string strHaspId, ICollection<SCMLib.ServerSessions.Error> arrErrors, SessionStatus ssStatus)
	{
		// iChangeCount is used only for progress tracing; the loop below runs until the enumerator
		// is exhausted, whatever the count says.
		Tracer.TraceInfo(string.Format(SCMLib.Properties.Resources.STR_NUBMER_REPORTING_CHANGES, iChangeCount));
		using (SqlConnection con = GetSCMsqlConnection(strServerName))
		{
			// The event is created first because every change row carries its identifier. If the
			// id comes back as 0 or less, including the -1 default when no id could be read,
			// nothing is written and no cleanup runs.
			con.Open();

            //создаем запись в таблице SCC_Events
            //и находим идентификатор соответствующего этого запуска
			int nNewEvenetID = CreateNewEventInSCCEventsTable(con, dtJobStarted, strHaspId, strServerName, ssStatus);

            //если событие найдено, то сохраняем информацию об изменениях
			if (nNewEvenetID > 0)
			{
                //создаем комманду для создания новой 
                //информации об изменении объекта в таблице SCC_ChangeList
				using (SqlCommand cmdChList = con.CreateCommand())
				{
					// Both commands are built once and reused. Their typed parameters are added
					// here, and only the parameter values change for each change or detail.
					cmdChList.CommandText = SCQueries.INSERT_INFO_ABOUT_CHANGE_FOR_SCMDB;
					cmdChList.CommandTimeout = GetCommandTimeout();
					cmdChList.Parameters.Add(SCQueries.SCC_EVENTS_pnxEventType, SqlDbType.Int);
					cmdChList.Parameters.Add(SCQueries.SCC_EVENTS_pnxEventID, SqlDbType.Int);
					cmdChList.Parameters.Add(SCQueries.SCC_CHANGELIST_pvcObjectPath, SqlDbType.NVarChar);
					cmdChList.Parameters.Add(SCQueries.SCC_CHANGELIST_pvcObjectType, SqlDbType.NVarChar);
					cmdChList.Parameters.Add(SCQueries.SCC_CHANGELIST_pnxChangeType, SqlDbType.Int);
					cmdChList.Parameters.Add(SCQueries.SCC_CHANGELIST_pvcChangedBy, SqlDbType.NVarChar);
					cmdChList.Parameters.Add(SCQueries.SCC_CHANGELIST_pvcDomainController, SqlDbType.NVarChar);
					cmdChList.Parameters.Add(SCQueries.SCC_CHANGELIST_pdtWhenChanged, SqlDbType.DateTime);

                    //создаем комманду для создания детальной информации об изменении объекта 
                    //в таблице SCC_ChangeLogDetails
					using (SqlCommand cmdChDetail = con.CreateCommand())
					{
						cmdChDetail.CommandText = SCQueries.INSERT_INFO_ABOUT_CHANGE_DETAILS_FOR_SCMDB;
						cmdChDetail.CommandTimeout = GetCommandTimeout();
						cmdChDetail.Parameters.Add(SCQueries.SC_SCC_CHANGELIST_pnxRecordID, SqlDbType.Int);
						cmdChDetail.Parameters.Add(SCQueries.SC_SCC_CHANGELIST_pvcPropertyName, SqlDbType.NVarChar);
						cmdChDetail.Parameters.Add(SCQueries.SC_SCC_CHANGELIST_pvcAdditionalInfo, SqlDbType.NVarChar);
						cmdChDetail.Parameters.Add(SCQueries.SC_SCC_CHANGELIST_pvcOldValue, SqlDbType.NText);
						cmdChDetail.Parameters.Add(SCQueries.SC_SCC_CHANGELIST_pvcNewValue, SqlDbType.NText);
						cmdChDetail.Parameters.Add(SCQueries.SC_SCC_CHANGELIST_fnbMultivalued, SqlDbType.Int);

                        //перебираем все изменения и для каждого выполняем команды по сохранению
						int i = 0;

                        // The change insert reports the new row's id through this output
                        // parameter. Its value is read after each ExecuteNonQuery and copied into
                        // the detail command, so the details of a change must be inserted after
                        // its change row.
                        SqlParameter recordIdReturnedParam = new SqlParameter(SCQueries.SCC_CHANGELIST_pnxRecordID, SqlDbType.Int);
                        recordIdReturnedParam.Direction = ParameterDirection.Output;
                        cmdChList.Parameters.Add(recordIdReturnedParam);


                        // Values that stay the same for the whole batch are set once before the
                        // loop: the event type constant 8 (the same value
                        // CreateNewEventInSCCEventsTable writes), the event id, strHaspId
                        // truncated to the domain-controller column, and an empty additional-info
                        // string for every detail.
                        cmdChList.Parameters[SCQueries.SCC_EVENTS_pnxEventType].Value = 8;
						cmdChList.Parameters[SCQueries.SCC_EVENTS_pnxEventID].Value = nNewEvenetID;
                        cmdChList.Parameters[SCQueries.SCC_CHANGELIST_pvcDomainController].Value = GetMaxLengthString(strHaspId, domainControllerMaxLength);
						cmdChDetail.Parameters[SCQueries.SC_SCC_CHANGELIST_pvcAdditionalInfo].Value = string.Empty;

						// i is incremented before MoveNext, so the final pass that finds no more
						// elements is also counted and may be traced.
						while (true)
						{
							i++;

							// Traces about every tenth of the expected count. With iChangeCount 25
							// the divisor is 25/10+1 = 3, so progress is logged at i = 3, 6, 9 and
							// so on. The +1 keeps the divisor at least 1 for counts below 10, and
							// in that case every pass is logged.
							if (i % ((iChangeCount / 10) + 1) == 0)
							{
								Tracer.TraceInfo(SCMLib.Properties.Resources.STR_SAVED_CHANGINGS + i);
							}

							if (!arrChanges.MoveNext())
								break;

							// A null or empty path is stored as an empty string, not as NULL,
							// because GetMaxLengthString maps both to string.Empty.
							cmdChList.Parameters[SCQueries.SCC_CHANGELIST_pvcObjectPath].Value = GetMaxLengthString(arrChanges.Current.strObjectPath, objectPathMaxLength);

							// Only the first character is upper-cased, so "user" becomes "User".
							// Null or empty types become an empty string, which also keeps
							// Substring from running on an empty value.
							string strObjTypeCapital = string.IsNullOrEmpty(arrChanges.Current.strObjectType) ?
								string.Empty : arrChanges.Current.strObjectType.Substring(0, 1).ToUpper() + arrChanges.Current.strObjectType.Substring(1);
							cmdChList.Parameters[SCQueries.SCC_CHANGELIST_pvcObjectType].Value = GetMaxLengthString(strObjTypeCapital, objectTypeMaxLength);
							cmdChList.Parameters[SCQueries.SCC_CHANGELIST_pnxChangeType].Value = (int)arrChanges.Current.ctChangeType;
							// Only one name is stored per change: the first key that GetWhoChanged
							// finds.
							cmdChList.Parameters[SCQueries.SCC_CHANGELIST_pvcChangedBy].Value = GetMaxLengthString(GetWhoChanged(arrChanges.Current), changedByMaxLength);
                            // DateTime.MinValue marks an unknown change time and is written as
                            // NULL.
                            cmdChList.Parameters[SCQueries.SCC_CHANGELIST_pdtWhenChanged].Value = arrChanges.Current.when == DateTime.MinValue ? DBNull.Value : (object)arrChanges.Current.when;

							// Besides inserting the row, this also fills recordIdReturnedParam
							// with the new change-list row id.
							cmdChList.ExecuteNonQuery();

                            //находим идентификатор записи для произведенного изменения
                            cmdChDetail.Parameters[SCQueries.SC_SCC_CHANGELIST_pnxRecordID].Value = recordIdReturnedParam.Value;

                            //перебираем детали изменения и сохраняем их
							foreach (SCChangeDetails list in arrChanges.Current.arrDetails)
							{
								// The loop over arrDetails runs zero times for a change without
								// details, so only the change row is written for it.
								cmdChDetail.Parameters[SCQueries.SC_SCC_CHANGELIST_pvcPropertyName].Value = 
                                    GetMaxLengthString(list.strPropName, propertyNameMaxLength);
								// The boolean flag is stored as the integer 1 or 0.
								cmdChDetail.Parameters[SCQueries.SC_SCC_CHANGELIST_fnbMultivalued].Value = list.bMulti? 1:0;
								// There are three outcomes. A value that is not flagged empty and
								// is non-empty is unescaped with AD_Utils.UnescapeString.
								// Otherwise a null string becomes NULL, and anything else, such as
								// a flagged "x" or "", becomes an empty string. The new value on
								// the next line follows the same rule.
								cmdChDetail.Parameters[SCQueries.SC_SCC_CHANGELIST_pvcOldValue].Value = !list.bOldEmpty && !string.IsNullOrEmpty(list.strOldVal) ? EllaVanLib.AD_Utils.UnescapeString(list.strOldVal) : list.strOldVal == null ? DBNull.Value : (object)string.Empty;
								cmdChDetail.Parameters[SCQueries.SC_SCC_CHANGELIST_pvcNewValue].Value = !list.bNewEmpty && !string.IsNullOrEmpty(list.strNewVal) ? EllaVanLib.AD_Utils.UnescapeString(list.strNewVal) : list.strNewVal == null ? DBNull.Value : (object)string.Empty;

								// Writes one detail row per property, each pointing at the record
								// id copied above.
								cmdChDetail.ExecuteNonQuery();
							}
						}

                        // Cleanup runs only after every change has been written. An exception
                        // inside the loop leaves the rows already inserted and skips cleanup.
                        Tracer.TraceInfo(SCMLib.Properties.Resources.STR_SAVED_ALL);
                        //выполняем чистку старых записей
                        CleanOldRecordsInDatabase(con, strServerName);
					}
				}
			}
		}
	}

    //вставка в таблицу events новой записи о событии и возврат идентификатора вставленной записи
    private int CreateNewEventInSCCEventsTable(SqlConnection sqlConn, DateTime dtJobStarted, string strHaspId, string strServerName, SessionStatus status)
    {
        // -1 is returned whenever the query yields no output value or one that does not parse as
        // an integer; WriteChangeBatch treats any value of 0 or less as failure.
        int retVal = -1; //по умолчанию это ошибка
        //создаем запрос
        string strProcedureName = SCQueries.CREATE_NEW_RECORD_FOR_SCC_EVENTS;
        //создаем входные параметры
        List<SqlParameter> inParams = new List<SqlParameter>();
        // Uses the same event type constant 8 as the change rows.
        SqlParameter someParam = new SqlParameter();
        someParam.ParameterName = SCQueries.SCC_EVENTS_pnxEventType;
        someParam.SqlDbType = System.Data.SqlDbType.Int;
        someParam.Direction = ParameterDirection.Input;
        someParam.Value = 8;
        inParams.Add(someParam);

        someParam = new SqlParameter();
        someParam.ParameterName = SCQueries.SCC_EVENTS_pvcHaspId;
        someParam.SqlDbType = System.Data.SqlDbType.NVarChar;
        someParam.Direction = ParameterDirection.Input;
        someParam.Value = strHaspId;
        inParams.Add(someParam);

        someParam = new SqlParameter();
        someParam.ParameterName = SCQueries.SCC_EVENTS_pdtEventTime;
        someParam.SqlDbType = System.Data.SqlDbType.DateTime;
        someParam.Direction = ParameterDirection.Input;
        someParam.Value = dtJobStarted;
        inParams.Add(someParam);

        someParam = new SqlParameter();
        someParam.ParameterName = SCQueries.SCC_EVENTS_fnxJobStatus;
        someParam.SqlDbType = System.Data.SqlDbType.Int;
        someParam.Direction = ParameterDirection.Input;
        // The SessionStatus value goes into an Int parameter, so the enum's numeric value is
        // stored.
        someParam.Value = status;
        inParams.Add(someParam);

        someParam = new SqlParameter();
        someParam.ParameterName = SCQueries.SCC_EVENTS_pvcServerName;
        someParam.SqlDbType = System.Data.SqlDbType.NVarChar;
        someParam.Direction = ParameterDirection.Input;
        // The server name is converted with ConvertEncodedManObjNameToNormal before it is stored,
        // while the registry lookups use the name unchanged.
        someParam.Value = Shared_Methods.ConvertEncodedManObjNameToNormal(strServerName);
        inParams.Add(someParam);

        //создаем выходной параметр
        SqlParameter outParam = new SqlParameter();
        // Receives the new event id, the only value this method reads back.
        outParam.ParameterName = SCQueries.SC_SCC_CHANGELIST_pnxRecordID;
        outParam.SqlDbType = System.Data.SqlDbType.Int;
        outParam.Direction = ParameterDirection.Output;

        //выполняем запрос на добавление записи и нахождение идентификатора записи
        object outValue = ExecuteSimpleQueryFromStringWithStoredCode(sqlConn, strProcedureName, inParams, outParam);
        //если идентификатор найден, то выставляем его выходную переменную
        if (outValue != null)
            int.TryParse(outValue.ToString(), out retVal);

        return retVal;
    }

    //взять имя того, кто внес изменение
    private string GetWhoChanged(SCChangeElem elem)
    {
        // Returns the first key that hWhoChanged.Keys enumerates, or an empty string when there
        // are none; any further keys are ignored.
        foreach (string who in elem.hWhoChanged.Keys) return who;
        return string.Empty;
    }

    //чистка старых записей в базе
    private void CleanOldRecordsInDatabase(SqlConnection sqlConn, string sServername)
    {
        // These defaults keep cleanup off, so without a key, or without the enabled and days
        // values, the procedure below is not called.
        int days = -1;
        bool cleanup = false;
        int rowcount = -1;

        //читаем настройки
        using (Microsoft.Win32.RegistryKey key = DB_Utils.GetOrCreateWorkedRegistryKey(SCMLib.Funcs.Combine(FileCollectingConsts.OFFICE_REGISTRY_SETTING_PATH, sServername), RegistryConsts.REG_VALUE_DB_CONN_STRING))
        {
            //считываем значения  
            if (key != null)
            {
                // The values are converted with Convert, so a numeric 0 disables cleanup and any
                // nonzero number enables it. A missing row limit falls back to 50000.
                cleanup = Convert.ToBoolean(key.GetValue(RegistryConsts.REG_VALUE_CLEANUP_ENABLED, 0));
                days = Convert.ToInt32(key.GetValue(RegistryConsts.REG_VALUE_CLEANUP_DAYSNUM, -1));
                rowcount = Convert.ToInt32(key.GetValue(RegistryConsts.REG_VALUE_CLEANUP_ROWLIMIT, 50000));
            }
        }

        //если прочитали значения и чистка разрешена, то выполняем процедуру чистки
        if (cleanup && days != -1)
        {
            //создаем входные параметры
            List<SqlParameter> inParams = new List<SqlParameter>();
            SqlParameter someParam = new SqlParameter();
            someParam.ParameterName = SCQueries.SC_SCC_EVENT_fnxDaysForLogClearing;
            someParam.SqlDbType = System.Data.SqlDbType.DateTime;
            someParam.Direction = ParameterDirection.Input;
            // The cutoff is the current local time minus the configured days, converted to UTC;
            // for days = 30 it is the moment 30 days ago, expressed in UTC.
            someParam.Value = System.DateTime.Now.AddDays((-1) * days).ToUniversalTime();
            inParams.Add(someParam);

            someParam = new SqlParameter();
            someParam.ParameterName = SCQueries.SC_SCC_EVENT_numRowsRemoved;
            someParam.SqlDbType = System.Data.SqlDbType.Int;
            someParam.Direction = ParameterDirection.Input;
            // Passed as the row limit for this procedure call.
            someParam.Value = rowcount;
            inParams.Add(someParam);

            someParam = new SqlParameter();
            someParam.ParameterName = SCQueries.SCC_EVENTS_pvcServerName;
            someParam.SqlDbType = System.Data.SqlDbType.NVarChar;
            someParam.Direction = ParameterDirection.Input;
            someParam.Value = Shared_Methods.ConvertEncodedManObjNameToNormal(sServername);
            inParams.Add(someParam);

            // No output parameter is requested, so the procedure's result is not read.
            ExecuteStoredProcedure(sqlConn, SCQueries.SCC_SCAN_REMOVE_OLD_EVENTS, inParams, null);

            Tracer.TraceInfo(SCMLib.Properties.Resources.STR_REMOVED_OLD_INFOEVENTS);
        }
    }

	///////////////////////////////////////
	/// ХЕЛПЕРЫ ДЛЯ РАБОТЫ С БАЗОЙ SCM ///
	/////////////////////////////////////
    //взять имя файла со скриптами для обновления структуры БД
    private string GetScriptsFileName()
    {
        // The script is looked for in the directory returned by GetSCMLibDirectory.
        return Funcs.Combine(Funcs.GetSCMLibDirectory(), scmDBSchemaFileName);
    }

    //получить SCM коннект к БД
	private SqlConnection GetSCMsqlConnection(string strServerName)
	{
		// The registry path is the office settings path combined with the server name, so each
		// server has its own connection string.
		string connectionString = DB_Utils.GetDBConnectString(RegistryConsts.REG_VALUE_DB_CONN_STRING, Funcs.Combine(FileCollectingConsts.OFFICE_REGISTRY_SETTING_PATH, strServerName));

		if (string.IsNullOrEmpty(connectionString))
			throw new Exception(SCMLib.Properties.Resources.STR_DB_NOT_CONFIGURED);

		// Returned unopened; callers open it and dispose of it with using.
		return new SqlConnection(connectionString);
	}

    //метод запуска процедуры записи информации о выполнении
	private void RunProcedureExecuteQueryFromFileList(SqlConnection sqlConn, string strSelect)
	{
		// Passes four inputs to the job-info procedure: the formatted text from the caller, a
		// start-executing subtype, a step name from resources and the step id -1.
		List<SqlParameter> inParams = new List<SqlParameter>();
		SqlParameter someParam = new SqlParameter();
		someParam.ParameterName = SCQueries.SQL_JOBS_JOB_ID;
		someParam.SqlDbType = System.Data.SqlDbType.NVarChar;
		someParam.Direction = ParameterDirection.Input;
		someParam.Value = strSelect;
		inParams.Add(someParam);

		someParam = new SqlParameter();
		someParam.ParameterName = SCQueries.SQL_JOBS_NAME;
		someParam.SqlDbType = System.Data.SqlDbType.NVarChar;
		someParam.Direction = ParameterDirection.Input;
		someParam.Value = SQL_Query_Consts.SQL_REPORT_SUB_TYPE_START_EXECUTING;
		inParams.Add(someParam);


		someParam = new SqlParameter();
		someParam.ParameterName = SCQueries.SQL_JOBSTEPS_STEP_NAME;
		someParam.SqlDbType = System.Data.SqlDbType.NVarChar;
		someParam.Direction = ParameterDirection.Input;
		someParam.Value = SCMLib.Properties.Resources.STR_ENDING_SCRIPT_EXECUTOR_PACKAGE;
		inParams.Add(someParam);


		someParam = new SqlParameter();
		someParam.ParameterName = SCQueries.SQL_JOBSTEPS_STEP_ID;
		someParam.SqlDbType = System.Data.SqlDbType.Int;
		someParam.Direction = ParameterDirection.Input;
		someParam.Value = -1;
		inParams.Add(someParam);

		SqlParameter rerturnValue = new SqlParameter();
		rerturnValue.ParameterName = SCQueries.SC_SCC_CHANGELIST_pnxRecordID;
		rerturnValue.SqlDbType = System.Data.SqlDbType.Int;
		// Declared as ReturnValue, so it receives the procedure's return status, which is only
		// written to the trace.
		rerturnValue.Direction = ParameterDirection.ReturnValue;


        //вставляем новую запись
		object executionResult = ExecuteStoredProcedure(sqlConn, SQL_Query_Consts.SQL_QUERY_INSERT_NEW_JOB_INFO_PROCEDURE, inParams, rerturnValue);

		Tracer.TraceInfo(string.Format(SCMLib.Properties.Resources.STR_END_PROCCESSING, executionResult));
	}

	//обрезка строки до максимальной длины
	private string GetMaxLengthString(string str, int maxLength)
	{
		// Null and empty input both yield string.Empty, never null.
		if (string.IsNullOrEmpty(str))
			return string.Empty;

		// For example, a 1500-character path with limit 1023 keeps its first 1023 characters;
		// shorter strings are returned unchanged.
		return str.Length > maxLength ? str.Substring(0, maxLength) : str;
	}

    //выполнить скрипт
	private void RunSimpleSqlQueryText(SqlConnection conn, string strQueryText)
	{
		using (SqlCommand cmd = conn.CreateCommand())
		{
			// The whole text is sent as one batch with the default text command type.
			cmd.CommandText = strQueryText;
			cmd.CommandTimeout = GetCommandTimeout();
			cmd.ExecuteNonQuery();
		}
	}

	/// <summary>
	///  Выполнить запрос и вернуть выходной параметр
	/// </summary>
	/// <param name="conn">соединение</param>
	/// <param name="procName">текст запроса</param>
	/// <param name="parameters">список параметров</param>
	/// <param name="outParam">выходной параметр</param>
	/// <returns>возвращаемое значение</returns>
	private object ExecuteSimpleQueryFromStringWithStoredCode(SqlConnection conn, string procName, List<SqlParameter> parameters, SqlParameter outParam)
	{
        object retVal = null;

		using (SqlCommand cmd = conn.CreateCommand())
		{
			// CommandType stays Text here, so procName is executed as SQL text with the given
			// parameters bound, unlike in ExecuteStoredProcedure.
			cmd.CommandText = procName;
			cmd.CommandTimeout = GetCommandTimeout();

			// The callers create these parameter objects fresh for each call, so they are attached
			// to this one command only.
			cmd.Parameters.AddRange(parameters.ToArray());

			if (outParam != null)
				cmd.Parameters.Add(outParam);
			
            cmd.ExecuteNonQuery();

			// The output value is read only after execution, once ADO.NET has filled it; when no
			// output parameter was given, null is returned.
			if(outParam != null)
				retVal = outParam.Value;
		}

        return retVal;
	}

	/// <summary>
	///  Выполнить сохраненную процедуру и вернуть выходной параметр
	/// </summary>
	/// <param name="conn">соединение</param>
	/// <param name="procName">имя процедуры</param>
	/// <param name="parameters">список параметров</param>
	/// <param name="outParam">выходной параметр</param>
	/// <returns>возвращаемое значение</returns>
	private object ExecuteStoredProcedure(SqlConnection conn, string procName, List<SqlParameter> parameters, SqlParameter outParam)
	{
        object retVal = null;

		using (SqlCommand cmd = conn.CreateCommand())
		{
			cmd.CommandText = procName;
			// Runs procName as a stored procedure name; callers pass null as outParam when they
			// need no result.
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.CommandTimeout = GetCommandTimeout();

			cmd.Parameters.AddRange(parameters.ToArray());

			if (outParam != null)
				cmd.Parameters.Add(outParam);
				
			cmd.ExecuteNonQuery();

			// Returns null without an outParam; with one, it returns whatever the procedure set,
			// which may be DBNull.
			if(outParam != null)
				retVal = outParam.Value;
		}

        return retVal;
	}
}
