/*
 * Builds the text pieces of a WMI change report for one server and joins them into one body.
 * CreateReport compares a previous and a current snapshot file, filters the changes, adds
 * who-changed data from event logs, and then renders each change as a table row.
 * CreateReportByChanges renders a change set passed in by the caller instead. Each piece grows in
 * its own StringBuilder, is read through a string property, and StandartBuilding joins them in a
 * fixed order. Errors go into a list, and a failed run drops the table pieces; static counters let
 * several instances add their totals to one shared summary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EllaVanLib.DataBase;
using EllaVanLib.DataBase.SC;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Web;
using EllaVanLib;
using SCMLib.DataCollecting;
using RepositoryLib;
using sessioninterfaces;

namespace SCMLib
{
    /// <summary>
    /// Outcome of the stage before rendering. Only the two CreateAttachedReportIdentify methods set
    /// Success or Warnings, depending on isAttach; otherwise the value stays None.
    /// CreateReportFooter writes a status line only for Success.
    /// </summary>
    public enum WMIReportFirstRunResult
    {
        /// <summary>
        /// Normal shares its value with None, so a comparison gives the same result with either
        /// name.
        /// </summary>
        Success
            , Warnings
            , None
            , Normal = None
    }

    /// <summary>
    /// Обрабатывает необходимую информацию для создания отчета
    /// Используется дважды - для создания отчета об изменениях и для создания всего отчета для папки
    /// </summary>
    public class WMIReportPuzzle
    {
        private const string TableCloseHtml = "[table close]";
        private const string FooterServerFormat = "[footer: {0}]";
        private const string FooterText = "[footer]";
        private const string PolicyText = "[policy]";
        private const string NotAvailableText = "[not available]";
        private const string TextSeparator = "[separator]";
        private const string BodyHeaderFullText = "[report header]";
        private const string BodyHeaderFullExtra = "[report header extra]";
        private const string BodyHeaderTrialText = "[trial report header]";
        private const string ColumnNamesHtml = "[column names]";
        private const string CellStartHtml = "[cell start]";
        private const string CellNextHtml = "[cell next]";
        private const string CellEndHtml = "[cell end]";
        private const string TrialDaysLeftFormat = "[trial days left: {0}]";
        private const string ReportNoteFormat = "[note for {0}: {1}]";
        private const string StageFormat = "[stage {0} of {1}]";
        private const string ProgressTitle = "[report]";
        private const string AnalyzingFormat = "[analyzing{0}]";
        private const string ProcessingFormat = "[processing {0}]";
        private const string CompareErrorFormat = "[compare error for {0}: {1}]";
        private const string GenerateErrorFormat = "[report error for {0}: {1}]";
        private const string ProgressTraceMax = "[max]";
        private const string ProgressTraceCurrent = "[current]";
        private const string ProgressTraceStep = "[step]";
        private const string TraceCanceledText = "[canceled]";
        private const string TraceRemoveDcPrefix = "[remove dc objects]";
        private const string TraceChangesPrefix = "[changes]";
        private const string TraceFilterPrefix = "[filter]";
        private const string DcObjectTypeFirst = "[dc object type 1]";
        private const string DcObjectTypeSecond = "[dc object type 2]";
        private const string ObjectPathPrefix = "[object path prefix]";
        private const string ObjectPathReplacement = "[object path replacement]";
        private const string ExcludedPropertiesFile = "[excluded properties]";
        private const string PropertyPatternSeparator = "[separator]";
        private const string DumpDateFormat = "[dump date format]";
        private const string WhoUnknownText = "[who unknown]";
        private const string WhoUnknownSuffix = "[who unknown suffix]";
        private const string WhoNoAuditText = "[who no audit]";
        /// <summary>
        /// The four summary pieces are joined with the counts between them. For example, counts 2,
        /// 1 and 3 give "Report summary: 2 objects were created", then "1 objects were deleted",
        /// then "3 attributes were changed", each on its own indented line.
        /// </summary>
        private const string SummaryAddedText = "Report summary: ";
        private const string SummaryRemovedText = " objects were created\r\n         ";
        private const string SummaryModifiedText = " objects were deleted\r\n         ";
        private const string SummaryEndText = " attributes were changed\r\n";

        /// <summary>
        /// Shared by every instance. UpdateReportSummary adds each report's counts here when
        /// isAccumulateSummary is set, InitAccumulateSummary zeros them, and
        /// SetReportAccumulateSummary writes them out. The totals keep growing across reports until
        /// InitAccumulateSummary runs.
        /// </summary>
        public static long m_accumAdded;
        public static long m_accumRemoved;
        public static long m_accumModified;

        /* Имя сервера */
        private string m_serverName = string.Empty;

        /// <summary>
        /// When true, UpdateReportSummary adds this report's counts to the static totals and writes
        /// no summary for this report.
        /// </summary>
        private bool m_isAccumulateSummary = false;

        /* Путь до предыдущей выгрузки */
        private string m_pathDumpPrev = string.Empty;

        /* Путь до выгрузки на данный момент */
        private string m_pathDump = string.Empty;

        /* Информация о выполняемой задаче, чтобы можно было получить параметры для фильтров */
        private CTaskInfo m_taskInfo;

        /* Переменная, отвечающая, создан ли отчет о качестве или нет */
        private bool m_isAttach = false;

        /* Переменная указывающая была ли получена текущая выгрузка в ходе чтения loop'ом */
        private bool m_isAuditProblem = false;

        /* Результаты обработки до формирования отчета */
        private WMIReportFirstRunResult m_resultFirstRun;

        /* Булевская переменная, указывающая, были ли созданы разница */
        private bool m_isNoChanges = false;

        /* Отчет строится по переданным изменениям */
        private bool m_isByChanges;

        /* Разница между двумя выгрузками */
        private SCChanges m_fschanges;

        /* Список изменений для отчета */
        private ArrayList m_changes;

        /* Список ошибок, которые возникли */
        private List<string> m_reportErrors = new List<string>();

        /* Дополнительное сообщение для отчета */
        private string m_reportNote = string.Empty;

        /* Части отчета */
        StringBuilder TABLE_CLOSE = new StringBuilder();
        /// <summary>
        /// CreateReportFooterText fills the footer with the server returned by AD_Utils.GetServer
        /// and the footer text; StandartBuilding places it last.
        /// </summary>
        StringBuilder footer = new StringBuilder();
        StringBuilder report_body_header = new StringBuilder();
        StringBuilder report_body_header_alternate = new StringBuilder();
        StringBuilder no_changes = new StringBuilder();
        StringBuilder TABLE_ROW_HEADER = new StringBuilder();
        /// <summary>
        /// VisualizateChangeOnPropertyLevel adds one row per change to TABLE_BODY. The catch blocks
        /// in both report methods replace this builder, TABLE_CLOSE and TABLE_ROW_HEADER with empty
        /// ones.
        /// </summary>
        StringBuilder TABLE_BODY = new StringBuilder();
        StringBuilder TABLE_SUMMARY = new StringBuilder();
        /// <summary>
        /// CreateReportFooter writes header after the body is done: policy text, report info,
        /// update and support lines, and the status line. StandartBuilding still places it first.
        /// </summary>
        StringBuilder header = new StringBuilder();
        StringBuilder policy_body = new StringBuilder();

        /* Изменения, переданные для построения отчета */
        public SCChanges ExternalChangesForReport;

        /* Контрол ProgressBar'а */
        public ProgressBarF m_pbar;

        /* Прогресс задачи */
        public string m_sTaskCanceled = "Task is canceled.";
        /// <summary>
        /// InitProgress uses these two values to add a stage suffix to the progress title, but only
        /// when the maximum is above 1.
        /// </summary>
        public int m_currentProgressStage = 1;//to visualize in taskmanager
        public int m_maxProgressStage = 1;//to visualize in taskmanager

        /* Изменения, которые должны были быть сделаны в ходе срванения файлов */
        SCChanges m_doneChanges;

        /* Изменения, которые должны были быть сделаны в ходе срванения файлов */
        public SCChanges DoneChanges
        {
            // CreateReportIdentifyChanges merges these extra changes into the compared list before
            // sorting and recounting; when this is null, nothing is merged.
            set { m_doneChanges = value; }
            get { return m_doneChanges; }
        }

        /* Имя сервера */
        public string serverName { set { m_serverName = value; } get { return m_serverName; } }

        /* Переменная, указывающая, было ли выполнение групповых политик отменено */
        private bool m_canceled = false;

        /* Переменная, указывающая, было ли выполнение групповых политик отменено */
        public bool isCanceled { set { m_canceled = value; } get { return m_canceled; } }

        /* Флаг, указывающий, нужно ли создавать отчет о накопленных изменениях или нет (будет создан summary-report на сайте) */
        public bool isAccumulateSummary { set { m_isAccumulateSummary = value; } get { return m_isAccumulateSummary; } }

        /* Флаг, указывающий на то, что выполняется в режиме quality и нужно проверить ту или иную выгрузку */
        public bool isAttach { set { m_isAttach = value; } get { return m_isAttach; } }

        /* Флаг, указывающий на то, что необходимая для выполнения задачи выгрузка не была получена loop'ом might be deleted*/
        public bool isAuditProblem { get { return m_isAuditProblem; } set { m_isAuditProblem = value; } }

        /* Указывает были ли изменения вообще */
        public bool isNoChanges { get { return m_isNoChanges; } }

        /* Результат работы до формирования отчета */
        public WMIReportFirstRunResult resultFirstRun { get { return m_resultFirstRun; } }

        /* Путь до предыдущей выгрузки */
        public string pathDumpPrev { get { return m_pathDumpPrev; } }

        /* Путь до выгрузки на данный момент */
        public string pathDump { get { return m_pathDump; } }

        /* Разница между двумя выгрузками */
        public SCChanges fschanges { get { return m_fschanges; } }

        /* Часть тела отчета */
        public string reportBodyFooter { get { return TABLE_CLOSE.ToString(); } }

        /* Часть тела отчета */
        public string reportFooter { get { return footer.ToString(); } }

        /* Часть тела отчета */
        public string reportBodyHeader { get { return report_body_header.ToString(); } }

        /* Часть тела отчета */
        public string reportBodyHeaderAlternate { get { return report_body_header_alternate.ToString(); } }

        /* Часть тела отчета */
        public string reportNoChanges { get { return no_changes.ToString(); } }

        /* Список ошибок, которые возникли */
        public List<string> reportErrors { get { return m_reportErrors; } }

        /* Часть тела отчета */
        public string reportBodyColumnNames { get { return TABLE_ROW_HEADER.ToString(); } }

        /* Часть тела отчета */
        public string reportBodyRows { get { return TABLE_BODY.ToString(); } }

        /* Часть тела отчета */
        public string reportSummary { get { return TABLE_SUMMARY.ToString(); } }

        /* Часть тела отчета */
        public string reportHeader { get { return header.ToString(); } }

        /* Текст в случае триальной версии */
        public string reportPolicy { get { return policy_body.ToString(); } }

        /// <summary>
        /// Если обработка идет из формы с отображением найденых результатов,
        /// текст о лицензии в отдельную часть отчета не добавляется.
        /// </summary>
        private bool flgIsShowingResultsDlg = false;

        /// <summary>
        /// Если обработка идет из формы с отображением найденых результатов,
        /// текст о лицензии в отдельную часть отчета не добавляется.
        /// </summary>
        public bool flgReportDlg
        {
            get { return flgIsShowingResultsDlg; }
            set { flgIsShowingResultsDlg = value; }
        }

        /// <summary>
        /// Инициализирует поля отечета, которые суммируют все изменения
        /// </summary>
        public static void InitAccumulateSummary()
        {
            // Zeroes the shared totals. The totals are static, so without this call they keep
            // counts from earlier reports.
            m_accumAdded = 0;
            m_accumRemoved = 0;
            m_accumModified = 0;
        }

        /* Конструктор, нужен, чтобы сформировать отчет о качестве */
        public WMIReportPuzzle(CTaskInfo ti, DateTime current_dump_date)
        {
            // Builds only a file name, from the dump date plus the snapshot extension.
            // m_pathDumpPrev stays empty and m_fschanges stays null, so
            // CreateReportIdentifyChanges returns before comparing.
            m_taskInfo = ti;
            m_pathDump = WMISnapShot.ConstructFileName(current_dump_date) + WMISnapShot.GetSnapshotFileExt();
        }

        public WMIReportPuzzle(CTaskInfo ti, SCChanges byChanges, DateTime current_dump_name) : this(ti, current_dump_name)
        {
            // This constructor only stores ExternalChangesForReport; the report methods read the
            // change set passed to CreateReportByChanges, not this field.
            this.ExternalChangesForReport = byChanges;
        }

        /* Конструктор, чтобы формировать отчет об изменениях */
        public WMIReportPuzzle(string pathDumpPrev, string pathDump, CTaskInfo ti)
        {
            // This is the only constructor that creates an empty SCChanges, so fschanges is
            // non-null even when pathDumpPrev is empty and no comparison runs.
            m_taskInfo = ti;
            m_pathDumpPrev = pathDumpPrev;
            m_pathDump = pathDump;
            m_fschanges = new SCChanges();
        }

        /// <summary>
        /// Главная функция композиции отчета
        /// </summary>
        public void CreateReport(ref SCChanges fsc)
        {
            try
            {
                // Starts as None with no changes; GenerateReportContent recomputes m_isNoChanges
                // once it reaches the change list.
                m_resultFirstRun = WMIReportFirstRunResult.None;
                m_isNoChanges = true;

                /* Формируем закрывающую часть таблицы */
                CreateReportTableClose();

                /* Формируем footer */
                CreateReportFooterText();

                /* Проверяем наличие текущей выгрузки */
                if (!File.Exists(m_pathDump))
                {
                    // Outside Quality Audit mode a missing current dump is fatal: the exception
                    // goes to the catch below and becomes the report's only error.
                    if (!isAttach)
                        /* Что-то случилось и папка ... стала не доступна */
                        throw new Exception("File : " + m_pathDump + " is not available. Net Share was deleted during the CAP.");
                    // In Quality Audit mode the method counts the dump files in the dump's folder.
                    // With fewer than two, the attached-report messages are written; in either
                    // case the report says there are no changes.
                    if (IsThisAnAuditProblem(m_pathDump))//призник проблемы с папкой.
                    {
                        //если мы в режиме Attach to report - то формируем только те сообщения которые должны быть для этого режима
                        CreateAttachedReportIdentifyErrors();
                        CreateAttachedReportIdentifyNoBackUpData();
                    }

                    /* Нет изменений */
                    CreateReportNoChanges();
                }
                else
                {
                    // Progress is set up before the comparison, which then drives the same bar
                    // through its stage steps.
                    InitProgress();
                    /* Генерируем разницу */
                    /* Получаем информацию о who изменил объект, через анализ событий в логах */
                    CreateReportIdentifyChanges();

                    // The ref parameter is set before rendering, so the caller gets the compared,
                    // filtered and sorted set even if GenerateReportContent throws later.
                    fsc = m_fschanges;
                    /* Строим отчет */
                    GenerateReportContent();
                }

            }
            catch (Exception e)
            {
                //Удаляем все, чтобы в отчете была одна ошибка
                TABLE_BODY = new StringBuilder();
                // Dropping the table pieces leaves only the header, the error list and the footer
                // in the StandartBuilding output.
                TABLE_CLOSE = new StringBuilder();
                TABLE_ROW_HEADER = new StringBuilder();

                // The generic message is added only when no earlier step logged an error.
                // CreateReportIdentifyChanges and GenerateReportContent both log their own error
                // before rethrowing, so in those cases this message is skipped.
                if (m_reportErrors.Count == 0)
                    // м.б. уже есть ошибки - созданные в ходе построения отчета, что раскрывает стэк глубже, чем это возможно вывести в SiteReporter
                    m_reportErrors.Add(string.Format(Features.wmi("Following error occured when processing report for server {0} : {1}"), m_serverName, e.Message + e.StackTrace));
                // CheckCanceled throws with exactly this message, so a cancellation is traced as
                // information rather than as an error. The report errors still hold an entry for
                // it.
                if (e.Message == m_sTaskCanceled)
                {
                    Trace.TraceInformation("WMIReport.CreateReport: " + e.Message);
                }
                else
                {
                    Trace.TraceError("WMIReport.CreateReport:" + e.Message + "\r\n" + e.StackTrace);
                }
            }
            /* В любом случае - закрывающую часть HTML-файла нужно сформировать */
            try
            {
                // Runs after both success and failure, so the header and policy text are always
                // built; a failure here is added to the errors instead of being thrown.
                CreateReportFooter();
            }
            catch (Exception e)
            {
                m_reportErrors.Add("Server " + serverName + " : " + e.Message);
            }
        }

        /* Функция, которая создает отчет, если мы обрабатываем данные переданные нам. */
        public void CreateReportByChanges(SCChanges changes)
        {
            // Set first, so GenerateReportContent skips the dump-folder check and always updates
            // the summary for this change set.
            m_isByChanges = true;
            // These lines run outside the try below. An exception here, or a null change set,
            // reaches the caller, and no header or footer is built.
            WMIChangeBuilder.CalculateChanges(changes);
            m_fschanges = changes;
            // m_changes points to the same list object as the SCChanges, so rendering reads the
            // caller's list directly.
            m_changes = m_fschanges.changes;
            try
            {
                m_resultFirstRun = WMIReportFirstRunResult.None;
                m_isNoChanges = true;

                /* Формируем закрывающую часть таблицы */
                CreateReportTableClose();

                /* Формируем footer */
                CreateReportFooterText();

                // A first-snapshot time of DateTime.MinValue marks a missing starting dump. The
                // report then gets the attached-report messages and the no-changes text instead of
                // rows.
                if (changes.dt_First_Snapshot == System.DateTime.MinValue)//признак того что дамп не нашелся, а с него начинаем отсчет.
                {
                    CreateAttachedReportIdentifyErrors();
                    CreateAttachedReportIdentifyNoBackUpData();

                    /* Нет изменений */
                    CreateReportNoChanges();
                }
                else
                {
                    // There is no comparison step here; the changes are rendered as passed in,
                    // after CalculateChanges above.
                    InitProgress();
                    /* Строим отчет */
                    GenerateReportContent();
                }

            }
            catch (Exception e)
            {
                //Удаляем все, чтобы в отчете была одна ошибка
                TABLE_BODY = new StringBuilder();
                // Same handling as in CreateReport: the table pieces are dropped so that only the
                // error shows.
                TABLE_CLOSE = new StringBuilder();
                TABLE_ROW_HEADER = new StringBuilder();
                if (m_reportErrors.Count == 0)
                    // м.б. уже есть ошибки - созданные в ходе построения отчета, что раскрывает стэк глубже, чем это возможно вывести в SiteReporter
                    m_reportErrors.Add(string.Format(Features.wmi("Following error occured when processing report for server {0} : {1}"), m_serverName, e.Message + e.StackTrace));
                if (e.Message == m_sTaskCanceled)
                {
                    Trace.TraceInformation("WMIReport.CreateReport: " + e.Message);
                }
                else
                {
                    Trace.TraceError("WMIReport.CreateReport:" + e.Message + "\r\n" + e.StackTrace);
                }
            }
            /* В любом случае - закрывающую часть HTML-файла нужно сформировать */
            try
            {
                // As in CreateReport, the closing parts are built whatever happened above.
                CreateReportFooter();
            }
            catch (Exception e)
            {
                m_reportErrors.Add("Server " + serverName + " : " + e.Message);
            }
        }

        /// <summary>
        /// The table close is written before any rows exist; the catch blocks discard it when a run
        /// fails.
        /// </summary>
        private void CreateReportTableClose()
        {
            TABLE_CLOSE.Append(TableCloseHtml);
        }

        /// <summary>
        /// The footer names the server returned by AD_Utils.GetServer, which can differ from
        /// serverName.
        /// </summary>
        private void CreateReportFooterText()
        {
            footer.Append(string.Format(FooterServerFormat, EllaVanLib.AD_Utils.GetServer()));
            footer.Append(FooterText);
        }

        /// <summary>
        /// Формирует заключительную часть отчета
        /// </summary>
        void CreateReportFooter()
        {
            // The header is built here, after the body. It starts with the policy text, then the
            // update, trial and support lines from CreateReportPolicy, then the report info from
            // DB_Utils.GetReportsInfo2.
            header.Append(PolicyText);
            CreateReportPolicy();
            string notAvailable = NotAvailableText;
            string productName = Program.ProductName;
            header.Append(EllaVanLib.DB_Utils.GetReportsInfo2(Program.m_bFullVersion, productName, notAvailable, string.Empty, Program.ProductName));

            // A status line is added only for Success. The conditions are checked in order:
            // interrupted by an audit problem, then Quality Audit mode, then no errors, and
            // otherwise the not-created-correctly line.
            if (m_resultFirstRun == WMIReportFirstRunResult.Success)
            {
                if (isAuditProblem)
                {
                    header.Append(Features.db("Report creation was interrupted in the course of data processing, and this report contains incomplete information.") + Environment.NewLine);
                }
                else if (isAttach)
                {
                    header.Append(EllaVanLib.DB_Utils.LocalizeText("Report is generated in the Quality Audit mode.") + Environment.NewLine);
                }
                else if (m_reportErrors.Count == 0)
                {
                    header.Append(Features.db("All changes were saved in the report. Quality Audit has been completed successfully."));
                }
                else
                    header.Append(Features.db("Report wasn't created correctly.") + Environment.NewLine);
            }
        }

        /// <summary>
        /// Counts the files with the dump extension in the folder that holds the given path, and
        /// returns true when there are fewer than two. For example, a folder with only the current
        /// dump gives 1, so there is nothing earlier to compare with. Directory.GetFiles throws if
        /// the folder is missing, and the report methods' catch blocks handle that.
        /// </summary>
        private bool IsThisAnAuditProblem(string i)
        {
            string p = Path.GetDirectoryName(i);
            string[] files = System.IO.Directory.GetFiles(p, "*" + Globals.DumpFileExt());
            return (files.Length < 2);
        }

        /// <summary>
        /// Sets the outcome to Warnings in Quality Audit mode and to Success otherwise. It then
        /// writes the matching message and a pointer to the server link into the main body header.
        /// </summary>
        private void CreateAttachedReportIdentifyErrors()
        {
            if (isAttach)
            {
                m_resultFirstRun = WMIReportFirstRunResult.Warnings;
                report_body_header.Append(Features.db("Some Quality Audit operations were performed with errors due to incomplete initial data."));
            }
            else
            {
                m_resultFirstRun = WMIReportFirstRunResult.Success;
                report_body_header.Append(Features.db("WMI snapshot was generated successfully."));
            }
            report_body_header.Append(TextSeparator + Features.db("Click on the server name to get the detailed information about recent WMI snapshot."));
        }

        /// <summary>
        /// Writes the same outcome and text as CreateAttachedReportIdentifyErrors, but into the
        /// alternate body header. Callers run both methods, so both headers carry the message.
        /// </summary>
        private void CreateAttachedReportIdentifyNoBackUpData()
        {
            if (isAttach)
            {
                m_resultFirstRun = WMIReportFirstRunResult.Warnings;
                report_body_header_alternate.Append(Features.db("Some Quality Audit operations were performed with errors due to incomplete initial data."));
            }
            else
            {
                m_resultFirstRun = WMIReportFirstRunResult.Success;
                report_body_header_alternate.Append(Features.db("WMI snapshot was generated successfully."));
            }
            report_body_header_alternate.Append(TextSeparator + Features.db("Click on the server name to get the detailed information about recent WMI snapshot."));
        }

        /// <summary>
        /// Adds a blank line first unless the outcome is Success, then adds the about text.
        /// </summary>
        void CreateReportNoChanges()
        {
            m_isNoChanges = true;
            if (m_resultFirstRun != WMIReportFirstRunResult.Success)
                no_changes.Append("\r\n");
            no_changes.Append(string.Format(Features.db("About this wmi report.")) + "\r\n");
        }

        /// <summary>
        /// The full and trial versions get different header text; only the full version gets the
        /// extra line.
        /// </summary>
        private void CreateReportBodyHeader()
        {
            if (Program.m_bFullVersion)
            {
                report_body_header.Append(string.Format(BodyHeaderFullText) + Environment.NewLine);
                report_body_header.Append(BodyHeaderFullExtra);
            }
            else
            {
                report_body_header.Append(string.Format(BodyHeaderTrialText) + Environment.NewLine);
            }
        }

        private void CreateReportColumnNames()
        {
            TABLE_ROW_HEADER.Append(ColumnNamesHtml);
        }

        /// <summary>
        /// Renders one change as a table row: row color, change-type marker, who and when, then
        /// server, object type, path and a details cell. approach is the row's position and only
        /// picks the color: even rows are lavender, odd rows ivory, so rows 0, 1, 2 are lavender,
        /// ivory, lavender.
        /// </summary>
        void VisualizateChangeOnPropertyLevel(SCChangeElem i, long approach)
        {
            string notAvailable = NotAvailableText;
            string backgroundColor = (approach % 2 == 0) ? "lavender" : "ivory";

            TABLE_BODY.Append("<tr style=\"background-color:" + backgroundColor + "\"> ");

            // A change type other than these three adds no marker.
            switch (i.ctChangeType)
            {
                case ChangeType.Added:
                    TABLE_BODY.Append("cgreen");
                    break;

                case ChangeType.Deleted:
                    TABLE_BODY.Append("cmagenta");
                    break;

                case ChangeType.Modified:
                    TABLE_BODY.Append("cblue");
                    break;
            }

            String who = notAvailable;
            String when = notAvailable;
            // Only the full version shows who and when, with when in local time; otherwise both
            // cells show the not-available text. GetWhoChangedString reads the entries that
            // FillDefaultWhoChanged may have added.
            if (Program.m_bFullVersion)
            {
                who = i.GetWhoChangedString();
                when = i.when.ToLocalTime().ToString();
            }

            TABLE_BODY.Append(CellStartHtml + backgroundColor + "\"> " + DataEscape(who)
              + CellNextHtml + backgroundColor + "\"> " + DataEscape(when)
              + CellEndHtml);

            // The object type is unescaped with AD_Utils, and a null or empty value becomes
            // "Unknown type". A missing path becomes "Unknown path".
            string dn = (i.strObjectType != null) ? EllaVanLib.AD_Utils.UnescapeString(i.strObjectType) : null;
            if (dn == null || dn.Length == 0) dn = "Unknown type";
            String path = i.strObjectPath;
            if (path == null || path.Length == 0) path = "Unknown path";
            // Every cell value is HTML-encoded through DataEscape before it is added.
            TABLE_BODY.Append(CellStartHtml + backgroundColor + "\"> " + DataEscape(serverName)
              + CellNextHtml + backgroundColor + "\"> " + DataEscape(dn)
              + CellNextHtml + backgroundColor + "\"> " + DataEscape(path)
              + CellNextHtml + backgroundColor + "\"> ");

            /* Генерируем строку содержимое обрабатываемого атрибута */
            if (i.arrDetails.Count > 0)
            {
                String display = String.Empty;
                foreach (SCChangeDetails di in i.arrDetails)
                {
                    // Details flagged as deleted are skipped.
                    if (di.bDeleted)
                        continue;

                    // For multi-value properties only the non-empty new values are kept. They are
                    // joined with no separator and no property name.
                    if (i.MultuValue == WMISCMValueType.MultiValue)
                    {
                        if (!string.IsNullOrEmpty(di.strNewVal))
                            display += di.strNewVal;
                        continue;
                    }

                    // Old and new values are unescaped and wrapped in double quotes (char 34),
                    // with null treated as empty; a null old value therefore shows as "".
                    String strTemplate2 = ((char)34) + EllaVanLib.AD_Utils.UnescapeString(di.strOldVal != null ? di.strOldVal : string.Empty) + ((char)34);
                    String strTemplate = ((char)34) + EllaVanLib.AD_Utils.UnescapeString(di.strNewVal != null ? di.strNewVal : string.Empty) + ((char)34);

                    if (i.ctChangeType == ChangeType.Modified)
                    {
                        // The __PATH property, matched case-insensitively, gets its own wording:
                        // changed when both values exist, deleted when only the old one does,
                        // added to audit when only the new one does.
                        if (di.strPropName.Equals("__PATH", StringComparison.OrdinalIgnoreCase))
                        {
                            if (!string.IsNullOrEmpty(di.strOldVal) && !string.IsNullOrEmpty(di.strNewVal))
                            {
                                display = display + " " + di.strPropName + " was changed from "
                                       + strTemplate2 + " to " + strTemplate + Environment.NewLine;
                            }
                            else if (!string.IsNullOrEmpty(di.strOldVal))
                            {
                                display = display + " " + di.strPropName + " was deleted "
                                       + strTemplate2 + Environment.NewLine;
                            }
                            else if (di.strNewVal.Length > 0)
                            {
                                display = display + " " + di.strPropName + " is added to audit "
                                       + strTemplate + Environment.NewLine;
                            }

                        }
                        else
                        {
                            // Other modified properties read like: State changed from "Stopped" to
                            // "Running". With no old value, only the name and the raw new value,
                            // without quotes, are shown.
                            if (!string.IsNullOrEmpty(di.strOldVal))
                            {
                                display = display + " " + di.strPropName + " changed from "
                                  + strTemplate2 + " to "
                                  + strTemplate + Environment.NewLine;
                            }
                            else
                            {
                                display = display + " " + di.strPropName + ": "
                                   + di.strNewVal + Environment.NewLine;
                            }
                        }
                    }
                    else
                    {
                        // Added changes show the quoted new value; Deleted changes show the quoted
                        // old value.
                        display = display + " " + di.strPropName + ": "
                          + (i.ctChangeType == ChangeType.Deleted ? strTemplate2 : strTemplate) + Environment.NewLine;
                    }
                }

                // If every detail was skipped or empty, the row says details are not available.
                if (!string.IsNullOrEmpty(display))
                {
                    // Added and Deleted rows get a label before the values. The label is added
                    // without encoding, while the details text is encoded.
                    if (i.arrDetails.Count != 0 && i.ctChangeType != ChangeType.Modified)
                    {
                        TABLE_BODY.Append((i.ctChangeType == ChangeType.Added) ? "Optional parameter was added with value:" : "Optional parameter was removed with value:");
                    }
                    TABLE_BODY.Append(DataEscape(display));
                }
                else
                    TABLE_BODY.Append("<td>Change details are not available.</td>");
            }
            else
            {
                TABLE_BODY.Append("<td>Change details are not available.</td>");
            }
            TABLE_BODY.Append("</tr>");
        } //VisualizateChangeOnPropertyLevel

        /// <summary>
        /// Encodes through HttpUtility.HtmlEncode; for example, a&lt;b becomes a&amp;lt;b.
        /// </summary>
        private string DataEscape(string i)
        {
            return HttpUtility.HtmlEncode(i);
        }

        /* Добавляет итоги по изменениям в отчет или в накопленные итоги */
        private void UpdateReportSummary()
        {
            // In accumulate mode the counts go to the static totals and this report gets no
            // summary. StandartBuilding then shows an empty summary unless
            // SetReportAccumulateSummary is called.
            if (isAccumulateSummary)
            {
                m_accumAdded += fschanges.added;
                m_accumRemoved += fschanges.removed;
                m_accumModified += fschanges.modified;
                return;
            }

            // The counts come from fschanges. In the compare path, RecountChanges rebuilt them
            // after filtering; in the by-changes path they are whatever the passed set holds after
            // CalculateChanges.
            string added = fschanges.added.ToString();
            string removed = fschanges.removed.ToString();
            string modified = fschanges.modified.ToString();
            TABLE_SUMMARY.Append(SummaryAddedText + added + SummaryRemovedText + removed
                + SummaryModifiedText + modified + SummaryEndText);
        }

        /* Формирует сведения о лицензии, обновлениях и поддержке */
        private void CreateReportPolicy()
        {
            // The trial text is filled with the days left from Program.m_lh. It reaches the
            // header, and the policy body, only for a full version in evaluation.
            string trialText = TrialDaysLeftFormat;
            int daysLeft = 0;
            daysLeft = Program.m_lh.GetDaysLeft();
            string updateInfo = string.Empty;
            // Update info is requested only when About.version is set, and added to the header
            // only when it is non-empty.
            if (!string.IsNullOrEmpty(EllaVanLib.About.version))
            {
                updateInfo = EllaVanLib.Updater.GenerateUpdateInfo(EllaVanLib.About.title, EllaVanLib.About.productCode, EllaVanLib.About.version, Program.ProductCode);
            }
            if (!string.IsNullOrEmpty(updateInfo))
            {
                header.Append("\r\n" + updateInfo + "\r\n");
            }

            trialText = string.Format(trialText, daysLeft);
            // With flgReportDlg set, this method puts only the note into policy_body; the header
            // still gets the trial and support lines.
            if (!flgReportDlg)
            {
                policy_body.Append(PolicyText);
            }
            if (Program.m_bFullVersion && Program.m_lh.IsEval())
            {
                header.Append(trialText);
                if (!flgReportDlg)
                {
                    policy_body.Append(trialText);
                }
            }

            // The support expiry text is trimmed and added to the header when it is non-empty.
            string supportInfo = Program.m_lh.GenSupportExpireInfo(EllaVanLib.About.title).Replace(Environment.NewLine, Environment.NewLine).Trim();
            if (!string.IsNullOrEmpty(supportInfo))
            {
                header.Append(supportInfo);
            }
            if (!string.IsNullOrEmpty(m_reportNote))
            {
                policy_body.Append(string.Format(ReportNoteFormat, serverName, m_reportNote));
            }
        }

        /* Готовит ProgressBar к обработке */
        private void InitProgress()
        {
            // Without a progress bar there is nothing to do; CheckCanceled also does nothing in
            // that case.
            if (m_pbar == null)
                return;

            string stage = string.Empty;
            // With current stage 2 and maximum 3, the separator and the stage format filled with 2
            // and 3 are added to the title. With a maximum of 1 there is no suffix.
            if (m_maxProgressStage > 1)
            {
                stage = TextSeparator + string.Format(StageFormat, m_currentProgressStage.ToString(), m_maxProgressStage.ToString());
            }
            // A title already set by the caller is kept; only an empty title is replaced.
            if (string.IsNullOrEmpty(m_pbar.title))
            {
                m_pbar.title = ProgressTitle;
            }
            m_pbar.ShowTitle(m_pbar.title + stage);
            // Resets the bar to zero with an empty message before the comparison starts.
            m_pbar.ShowProgress(0, string.Empty);
        }

        /* Сравнивает выгрузки и дополняет изменения информацией из журналов событий */
        private void CreateReportIdentifyChanges()
        {
            try
            {
                // Cleared first, so an early return leaves no rows; GenerateReportContent then
                // reports no changes.
                m_changes = null;
                WMIChangeBuilder builder = new WMIChangeBuilder(m_taskInfo);
                // With no previous dump there is nothing to compare. The method returns before the
                // comparison and leaves m_fschanges as the constructor set it.
                if (string.IsNullOrEmpty(pathDumpPrev))
                    return;

                if (m_pbar != null)
                {
                    builder.m_pbar = m_pbar;
                }
                // The steps keep this order: compare, filter excluded properties, rewrite path
                // prefixes, add who data from event logs and defaults, merge DoneChanges, sort,
                // then recount. Recounting last makes the counts match the final list.
                m_fschanges = builder.Compare(pathDumpPrev, pathDump, serverName);
                CheckCanceled();
                FilterExcludedProperties(ref m_fschanges);
                ReplaceObjectPathPrefix(ref m_fschanges);
                string dumpFolder = Directory.GetParent(pathDumpPrev).ToString();
                m_changes = fschanges.changes;
                SCChangeElemComparer comparer = new SCChangeElemComparer();
                // serverName is replaced by the name recorded in the comparison result; later
                // rows, errors and the summary use it.
                serverName = fschanges.strServerName;

                int step = 1;
                if (m_pbar != null)
                {
                    // If the comparison left the bar full, it restarts at 0. The rest of the range
                    // is split into three steps of at least 1. For example, max 100 and current 40
                    // give step 20 and end at 100; max 100 and current 100 restart at 0, give step
                    // 33 and end at 99.
                    if (m_pbar.current >= m_pbar.max)
                    {
                        m_pbar.current = 0;
                    }
                    step = (m_pbar.max - m_pbar.current) / 3;
                    if (step < 1)
                    {
                        step = 1;
                    }
                    Trace.TraceInformation(ProgressTraceMax + m_pbar.max + ProgressTraceCurrent + m_pbar.current + ProgressTraceStep + step);
                    m_pbar.ShowProgress(m_pbar.current, string.Format(AnalyzingFormat, string.Empty));
                }
                CheckCanceled();
                // The three steps only move the bar and check for cancellation; no other work runs
                // in this loop.
                for (int stageIndex = 0; stageIndex < 3; stageIndex++)
                {
                    if (m_pbar != null)
                    {
                        CheckCanceled();
                        m_pbar.ShowProgress(m_pbar.current + step);
                    }
                }

                // Event log names are taken from the previous dump's folder, using names parsed
                // from both dump paths. The analyzer then adds who-changed data to the changes.
                List<string> eventLogNames = Repository.GetEventLogNames_wo_sub(dumpFolder, Repository.ParseFileName(pathDumpPrev), Repository.ParseFileName(pathDump));
                SCEventAnalyzer analyzer = new SCEventAnalyzer(Repository.ParseFileName(pathDumpPrev), Repository.ParseFileName(pathDump));
                analyzer.AddInformation(m_fschanges, eventLogNames);
                // Changes still without who data get a default entry afterwards.
                FillDefaultWhoChanged(m_fschanges);
                if (DoneChanges != null)
                {
                    m_fschanges.changes.AddRange(DoneChanges.changes);
                }
                // Sorting uses SCChangeElemComparer, and DoneChanges entries are sorted together
                // with the compared ones.
                m_fschanges.changes.Sort(comparer);
                m_changes = m_fschanges.changes;
                // m_changes is set again to the sorted list, and then the counts are rebuilt.
                RecountChanges();
            }
            catch (Exception e)
            {
                // Records a compare error with the server name and rethrows, so CreateReport skips
                // its generic message.
                m_reportErrors.Add(string.Format(CompareErrorFormat, serverName, e.Message));
                throw;
            }
        }

        /* Заполняет сведения о том, кто изменил объект, если они не найдены */
        private void FillDefaultWhoChanged(SCChanges changes)
        {
            // Runs for each change in the full version only. If audit data exists but no who entry
            // was found, the unknown text is used; if Audit is null, the no-audit text is used.
            // Both cases take the dump time as when.
            for (int index = 0; index < changes.changes.Count; index++)
            {
                SCChangeElem elem = (SCChangeElem)changes.changes[index];
                string who = string.Empty;
                DateTime when = DateTime.MinValue;
                if (Program.m_bFullVersion)
                {
                    // The dump time is parsed from the current dump path with DumpDateFormat and
                    // converted to local time, once per change.
                    DateTime dumpTime = EllaVanLib.AD_Utils.ParseDateTime(m_pathDump, DumpDateFormat).ToLocalTime();
                    if (elem.Audit != null)
                    {
                        if (elem.hWhoChanged.Count == 0)
                        {
                            string suffix = string.Empty;
                            if (elem.ctChangeType == ChangeType.Modified && !ChangesPerformsFlagger(elem))
                            {
                                suffix = WhoUnknownSuffix;
                            }
                            who = WhoUnknownText + suffix;
                            when = dumpTime;
                        }
                    }
                    else
                    {
                        who = WhoNoAuditText;
                        when = dumpTime;
                    }
                }
                // An entry is added only when a text was chosen, the time is set, and no entry
                // with that key exists, so existing who data stays. The change's when is then set
                // to the dump time. Outside the full version who stays empty and nothing is added.
                if (!string.IsNullOrEmpty(who) && when != DateTime.MinValue && !elem.hWhoChanged.Contains(who))
                {
                    elem.hWhoChanged.Add(who, when);
                    elem.when = when;
                }
            }
        }

        /* Убирает объекты контроллера домена из изменений */
        private void RemoveDomainControllerObjects(ref SCChanges changes)
        {
            try
            {
                if (!CurrentDC.IsComputerDC(m_serverName))
                    return;

                int count = changes.changes.Count;
                for (int index = 0; index < count; index++)
                {
                    SCChangeElem elem = (SCChangeElem)changes.changes[index];
                    if (elem.strObjectType.Equals(DcObjectTypeFirst, StringComparison.OrdinalIgnoreCase)
                        || elem.strObjectType.Equals(DcObjectTypeSecond, StringComparison.OrdinalIgnoreCase))
                    {
                        changes.changes.RemoveAt(index);
                        index--;
                        count--;
                    }
                }
            }
            catch (Exception e)
            {
                Trace.TraceWarning(TraceRemoveDcPrefix + e.ToString());
            }
        }

        /* Пересчитывает количество изменений по типам */
        private void RecountChanges()
        {
            // Resets the three counters and counts the current list by change type; types other
            // than Added, Modified and Deleted are not counted. An exception is only traced, so
            // the counts may be partial.
            try
            {
                fschanges.added = 0;
                fschanges.modified = 0;
                fschanges.removed = 0;
                for (int index = 0; index < fschanges.changes.Count; index++)
                {
                    SCChangeElem elem = (SCChangeElem)fschanges.changes[index];
                    switch (elem.ctChangeType)
                    {
                        case ChangeType.Added:
                            fschanges.added++;
                            break;
                        case ChangeType.Modified:
                            fschanges.modified++;
                            break;
                        case ChangeType.Deleted:
                            fschanges.removed++;
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                Trace.TraceWarning(TraceChangesPrefix + e.ToString());
            }
        }

        /* Заменяет начало пути объекта */
        private void ReplaceObjectPathPrefix(ref SCChanges changes)
        {
            // Replaces the case-insensitive object path prefix with the replacement text and keeps
            // the rest of the path. An exception, such as one from a null path, is traced and ends
            // the loop, so later paths stay unchanged.
            try
            {
                for (int index = 0; index < changes.changes.Count; index++)
                {
                    SCChangeElem elem = (SCChangeElem)changes.changes[index];
                    if (elem.strObjectPath.StartsWith(ObjectPathPrefix, StringComparison.OrdinalIgnoreCase))
                    {
                        elem.strObjectPath = ObjectPathReplacement + elem.strObjectPath.Substring(ObjectPathPrefix.Length);
                    }
                }
            }
            catch (Exception e)
            {
                Trace.TraceWarning(TraceChangesPrefix + e.ToString());
            }
        }

        /* Убирает изменения исключенных свойств */
        private void FilterExcludedProperties(ref SCChanges changes)
        {
            try
            {
                // The excluded patterns are the keys of the table loaded from the
                // excluded-properties file; the values are not used.
                Hashtable excluded = WMISnapShot.LoadProperties(ExcludedPropertiesFile);
                int count = changes.changes.Count;
                for (int index = 0; index < count; index++)
                {
                    SCChangeElem elem = (SCChangeElem)changes.changes[index];
                    bool isExcluded = false;
                    for (int detailIndex = 0; detailIndex < elem.arrDetails.Count; detailIndex++)
                    {
                        SCChangeDetails detail = (SCChangeDetails)elem.arrDetails[detailIndex];
                        // Each detail's name is built as object path, separator, property name and
                        // a trailing asterisk. It is tested against every pattern with
                        // AD_Utils.IsInWildcards, and one match removes the whole change, not just
                        // that detail.
                        string fullName = elem.strObjectPath + PropertyPatternSeparator + detail.strPropName + "*";
                        foreach (DictionaryEntry entry in excluded)
                        {
                            if (EllaVanLib.AD_Utils.IsInWildcards(fullName, entry.Key.ToString()))
                            {
                                isExcluded = true;
                                break;
                            }
                        }
                        if (isExcluded)
                            break;
                    }
                    if (isExcluded)
                    {
                        // After RemoveAt, later items shift down one place, so index and count
                        // step back. For example, with A, B, C and B removed at index 1, C moves
                        // to index 1 and is checked next.
                        changes.changes.RemoveAt(index);
                        index--;
                        count--;
                    }
                }
            }
            catch (Exception e)
            {
                // The try wraps the whole loop, so one failure stops filtering for the rest of the
                // list.
                Trace.TraceWarning(TraceFilterPrefix + e.ToString());
            }
        }

        /* Прерывает обработку, если задача отменена */
        private void CheckCanceled()
        {
            // Cancellation is noticed only when a progress bar is attached. Then either isCanceled
            // or the bar's doCancel flag throws an ApplicationException whose message is
            // m_sTaskCanceled.
            if (m_pbar == null)
                return;
            if (m_canceled || m_pbar.doCancel)
            {
                Trace.TraceInformation(TraceCanceledText);
                throw new ApplicationException(m_sTaskCanceled);
            }
        }

        /* Строит строки отчета по изменениям */
        private void GenerateReportContent()
        {
            try
            {
                // In compare mode, a dump folder with fewer than two dumps leads to the
                // attached-report messages and no rows or summary. The no-changes text is added
                // only when pathDumpPrev is empty.
                if (!m_isByChanges && IsThisAnAuditProblem(pathDump))
                {
                    CreateAttachedReportIdentifyErrors();
                    CreateAttachedReportIdentifyNoBackUpData();
                    if (pathDumpPrev.Length == 0)
                    {
                        CreateReportNoChanges();
                    }
                    return;
                }

                // This value decides in StandartBuilding whether the no-changes text or the
                // summary is shown.
                m_isNoChanges = m_changes == null || m_changes.Count == 0;
                if (m_changes != null && m_changes.Count != 0)
                {
                    CreateReportBodyHeader();
                    CreateReportColumnNames();
                    long approach = 0;
                    int progress = 0;
                    int progressStep = 1;
                    if (m_pbar != null)
                    {
                        // The progress maximum is the change count, at least 1, and the bar
                        // advances every max/100 changes: 250 changes give a step of 2, and 50
                        // give 1. Progress starts from the bar's current value.
                        m_pbar.min = 0;
                        m_pbar.max = m_changes.Count;
                        if (m_pbar.max < 1)
                        {
                            m_pbar.max = 1;
                        }
                        progress = m_pbar.current;
                        progressStep = m_pbar.max / 100;
                        if (progressStep < 1)
                        {
                            progressStep = 1;
                        }
                    }
                    foreach (SCChangeElem elem in m_changes)
                    {
                        CheckCanceled();
                        if (m_pbar != null)
                        {
                            progress++;
                            // The final position is also shown when progress reaches the maximum.
                            if (progress % progressStep == 0 | progress == m_pbar.max)
                            {
                                m_pbar.ShowProgress(progress, string.Format(ProcessingFormat, m_pbar.current.ToString()));
                            }
                        }
                        // Rows follow list order, which CreateReportIdentifyChanges sorted in the
                        // compare path.
                        VisualizateChangeOnPropertyLevel(elem, approach);
                        approach++;
                    }
                }
                else
                {
                    CreateReportNoChanges();
                }

                // The summary is written only when there was a previous dump, or in the by-changes
                // path.
                if (!string.IsNullOrEmpty(pathDumpPrev) || m_isByChanges)
                {
                    UpdateReportSummary();
                }
            }
            catch (Exception e)
            {
                // Records the rendering error before rethrowing, so the caller's generic message
                // is skipped.
                m_reportErrors.Add(string.Format(GenerateErrorFormat, serverName, e.Message));
                throw;
            }
        }

        /* Выставляем флаг об измененни/обработке фантомных/... объектов */
        private bool ChangesPerformsFlagger(SCChangeElem i)
        {
            return true;
        }

        /// <summary>
        /// Writes the static totals as the summary, in the same format as UpdateReportSummary. It
        /// appends, so each call adds another summary.
        /// </summary>
        public void SetReportAccumulateSummary()
        {
            TABLE_SUMMARY.Append(SummaryAddedText + m_accumAdded + SummaryRemovedText + m_accumRemoved
                + SummaryModifiedText + m_accumModified + SummaryEndText);
        }

        /* Генерирует тело отчета по нужному формату (html || text) */
        public string StandartBuilding()
        {
            StringBuilder sw = new StringBuilder();
            sw.Append(reportHeader);

            if (m_reportErrors.Count > 0)
            {
                foreach (string error in m_reportErrors)
                {
                    sw.Append(error + "\r\n");
                }
            }

            sw.Append(reportBodyHeader);

            //для Quality Audit Mode'а на рабочих станциях
            if (isNoChanges)
                sw.Append(reportNoChanges);
            // Column names, rows and table close are added even when empty; after a failed run
            // they hold empty builders.
            sw.Append(reportBodyColumnNames);
            sw.Append(reportBodyRows);
            sw.Append(reportBodyFooter);
            //for Quality per machine
            if (isNoChanges)
                sw.Append("\r\n");
            else
                sw.Append(reportSummary);
            sw.Append(reportFooter);
            return sw.ToString();
        }
    }
}
