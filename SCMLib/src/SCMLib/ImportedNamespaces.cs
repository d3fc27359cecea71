// Namespaces that first-commit files name in their usings but that hold no type any of them
// uses (the versioned error namespaces of ServerSessionLoader, and the block of usings that
// DataSaver and other files share). Declaring them lets those usings stand as written.
namespace EllaVanLib.Data { }
namespace EllaVanLib.Data.CrossBarViewColumns { }
namespace EllaVanLib.Data.SnapshotBasedViews { }
namespace EllaVanLib.DataBase.AD { }
namespace EllaVanLib.DataBase.AD.GP { }
namespace EllaVanLib.DataBase.Common { }
namespace EllaVanLib.DataBase.SCPreAudit { }
namespace SCMLib.DataCollecting.AD.GP { }
namespace SCMLib.EventCollecting { }
namespace SCMLib.AuditConfigurator { }
namespace SCMLib.Exceptions { }
namespace SCMLib.Win32Api { }
namespace SCMLib.Common_Files { }
namespace SCMLib.PermissionsProcessing { }
namespace WinAPIWrapper { }
namespace EllaVanLib.Parsers { }
namespace EllaVanLib.DataBase.DC { }
namespace EllaVanLib.SC { }
namespace EllaVanLib.AD { }
namespace SCMLib.Activity { }
namespace SCMLib.ConfigVersion.AuditErrorVersion.Version0 { }
namespace SCMLib.ConfigVersion.ReportErrorVersion.Version0 { }
namespace SCMLib.ConfigVersion.DatabaseErrorVersion.Version0 { }
namespace SCMLib.Common { }
namespace SCMLib.Licensing { }
namespace SCMLib.SCMService { }
namespace SCMLib.TaskInfo.Version3 { }
namespace SCMLib.EventAnalysis.Impl { }
namespace EllaVanLib.Configuration.NWScheduler { }
