using System;
using System.Collections.Generic;
using SCMLib.EventAnalysis.AuditTypes.ComputerState;
using SCMLib.EventAnalysis.Includes;
using SCMLib.EventAnalysis.Streams;
using SCMLib.ServerSessions;
using SCMLib.TaskInfo.Version2;
using SCMLib;

  /// <summary>
  /// Класс содержит методы для работы с журналом аудита.
  /// </summary>
  sealed class EventLogChangeCollector
  {
    private readonly string _adevtStorage;
    public EventLogChangeCollector(string adevtStorage)
    {
      _adevtStorage = adevtStorage;
    }

    /// <summary>
    /// Получить изменения состояния компьютера из файлов событий журнала аудита.
    /// </summary>
    /// <param name="adevtFiles">Файлы событий журнала аудита</param>
    /// <param name="changes">Результирующая коллекция</param>
    public void CollectChanges(List<EventLogFile> adevtFiles, List<ExtChange> changes)
    {
      List<string> files = new List<string>();
      foreach(EventLogFile elf in adevtFiles)
      {
        files.Add(Funcs.Combine(_adevtStorage, elf.FileName));
      }
      AdevtReader reader = new AdevtReader(files);
      foreach(String l in reader)
      {
        SystemStartStopEvent evtHandler = new SystemStartStopEvent();
        evtHandler.SetLine(l);
        if (evtHandler.isValidEvent())
        {
          AnalyzedEvent cse = new AnalyzedEvent(evtHandler);
          ExtChange ec = new ExtChange();
          ec.Change = cse.BuildComputerStateChange();
          ec.Audit = (AuditType)ReportFlags.General;
          changes.Add(ec);
        }
      }
    }
  }
