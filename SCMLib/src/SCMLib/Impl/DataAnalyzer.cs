using System;
using EllaVanLib;
using System.Collections.Generic;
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
using SessionStatus = sessioninterfaces.SessionStatus;

namespace SCMLib.Impl
{
    /// <summary>
    /// Предоставляет методы анализа данных для производных классов
    /// </summary>
    public class DataAnalyzer
    {
        /// <summary>
        /// Объект, в котором содержится информация, необходимая для сбора и обработки данных
        /// </summary>
        private SCMLib.TaskInfo.Version2.Configuration conf;

        private SidTranslator sidTranslator;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="conf">Объект, в котором содержится информация, необходимая для сбора и обработки данных</param>
        public DataAnalyzer(SCMLib.TaskInfo.Version2.Configuration conf, SidTranslator st)
        {
            this.conf = conf;
            sidTranslator = st;
        }


        /// <summary>
        /// Производит обработку доступных данных о конфигурации объекта.
        /// В результате выполнения могут быть созданы файлы изменений и файлы с ошибками даже в случае "чистого" выполнения.
        /// </summary>
        /// <param name="dataSaver">Класс, методы которого используются для сохранения информации</param>
        /// <remarks>Предварительно должен быть вызван метод CollectData на котором-либо типе DataCollectorWorker
        /// с тем же классом dataSaver.</remarks>
        public void AnalyzeCollectedData(DataSaver dataSaver)
        {
            string serverName = dataSaver.ServerName;
            ServerSession newSession = dataSaver.Session;
            
            //create changes file for server
            ServerSession prevSession = ServerSessionHelper.GetPreviousSession(dataSaver.SaveToDir, dataSaver.Session);
            AnalyzeCollectedData(dataSaver, prevSession);
        }

        public void AnalyzeCollectedData(DataSaver dataSaver, ServerSession previousSession)
        {    
            string serverName = dataSaver.ServerName;
            ServerSession newSession = dataSaver.Session;

            if (previousSession != null && previousSession.SystemSnapshots.Count > 0)
            {
                string fileName1 = Funcs.Combine(dataSaver.SaveToDir, previousSession.SystemSnapshots[0].FileName);
            }
            if (newSession != null && newSession.SystemSnapshots.Count > 0)
            {
                string fileName2 = Funcs.Combine(dataSaver.SaveToDir, newSession.SystemSnapshots[0].FileName);
            }

            //compute changes
            List<Error> errList = new List<Error>();
            SnapshotAnalysis analyser = new SnapshotAnalysis(serverName, dataSaver.TempPath, conf, dataSaver.Session.Edition, sidTranslator);
            Accumulator<SCChangeElem> changesReader = analyser.AnalyseData(previousSession, newSession, dataSaver.SaveToDir, errList);

            dataSaver.AddChangesFile(new ChangesFile(changesReader));
            dataSaver.AddError(errList);

            foreach (ChangesFile chf in dataSaver.Session.Changes)
            {
                Tracer.TraceFormatInfo(StringResolver.axq(1787402063), serverName, chf.ChangesCount);
            }
        }

        /// <summary>
        /// Сохраняет список изменений в базу данных
        /// </summary>
        /// <param name="serverName">Имя объекта мониторинга</param>
        /// <param name="managedObjectName">Имя сервера</param>
        /// <param name="dt">Дата и время обработки данных</param>
        /// <param name="cr">Список изменений</param>
        /// <param name="errList">Список ошибок</param>
        public static void SaveChangesToDb(string serverName, string managedObjectName, DateTime dt, IReader<SCChangeElem> cr, ICollection<Error> errList)
        {
            DatabaseSaver dbWorker = new DatabaseSaver();

            string objectType = string.Empty;

            ScObjCounter counter = new ScObjCounter(cr);
            counter.RefreshCount();
            int numOfErrors = Error.GetErrorsWithSeverity(errList, SeverityLevel.Error).Count;
            int numOfWarnings = Error.GetErrorsWithSeverity(errList, SeverityLevel.Warning).Count;

            SessionStatus status = SessionStatus.Unknown;
            if (numOfErrors > 0)
                status = SessionStatus.Error;
            else if (numOfWarnings > 0)
                status = SessionStatus.Warning;
            else
                status = SessionStatus.Info;

            dbWorker.SaveToDB(cr, counter.GetNumOf(), dt, managedObjectName, serverName, errList, status); 
        }
    }
}
