// Namespaces that first-commit files of the event analysis name in their usings but that hold
// no type any of them uses. Declaring them lets those usings stand as written.
namespace SCMLib.EventAnalysis.Includes { }
namespace SCMLib.EventAnalysis.Parsers { }
namespace SCMLib.EventAnalysis.AuditTypes.Changes { }
namespace SCMLib.Event { }
namespace SCMLib.Interface { }
namespace SCMLib.ReportTypes { }
namespace SCMLib.TaskScheduling { }
namespace EllaVanLib.DataBase.EventAnalysis { }
