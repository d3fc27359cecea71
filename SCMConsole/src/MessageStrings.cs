/*
 * Supplies the console's fixed message texts, captions and icons through static methods that take
 * no arguments. Three captions reuse AppStartup.ProductName. Some texts hold {0} or {1} slots for
 * string.Format, and others end in a colon or a space so that more text can follow. The two icon
 * methods share one builder, which makes a new Icon from a 32x32 bitmap on each call.
 */
using System.Drawing;

/// <summary>
/// The console's messages and captions. Scrambled names are hidden strings: each returns its own name.
/// </summary>
internal static class MessageStrings
{
    /// <summary>
    /// Reading AppStartup.ProductName runs AppStartup's static initializers first if they have not
    /// yet run, and these include the licence check.
    /// </summary>
    public static string MessageCaption() { return AppStartup.ProductName; }
    public static string MessageBoxTitle() { return AppStartup.ProductName; }
    public static string ExceptionCaption() { return AppStartup.ProductName; }
    public static string ErrorCaption() { return "Error"; }
    public static string WarningCaption() { return "Warning"; }
    public static string CredentialsDialogCaption() { return "Task credentials"; }
    public static string TaskCredentialsCaption() { return "Enter the account the scheduled task runs under"; }

    public static string ToolStarted() { return "The scheduled configuration check has started."; }
    public static string SuccessfullyCompleted() { return "The scheduled configuration check completed successfully."; }
    /// <summary>
    /// The {0} slot needs one argument through string.Format; shown unformatted, the braces appear
    /// as they are.
    /// </summary>
    public static string OneOrMoreProblems() { return "The scheduled configuration check completed with one or more problems: {0}"; }
    public static string CheckCommandLine() { return "The command line is not valid; check the parameters of the scheduled task."; }
    /// <summary>
    /// The trailing colon and space let the error's own text be appended directly, rather than
    /// formatted in.
    /// </summary>
    public static string ErrorOccurred() { return "An error occurred: "; }
    public static string DatabaseHint() { return "Check the database settings."; }

    /// <summary>
    /// The two slots need two arguments: string.Format with only one throws FormatException.
    /// </summary>
    public static string OpenErrorFormat() { return "Cannot open the report window for {0}: {1}"; }
    public static string ReportCreatedMessage() { return "The report has been created."; }
    public static string ReportFailedMessage() { return "The report has not been created."; }
    /// <summary>
    /// The trailing space lets a second sentence be appended directly, such as ChangeSnapshotsHint.
    /// </summary>
    public static string RangeError() { return "The start snapshot must be earlier than the end snapshot. "; }
    public static string ChangeSnapshotsHint() { return "Choose other snapshots."; }

    public static string FullVersionRequired() { return "This option is available in the full edition only."; }
    public static string RemoteAuditUnavailable() { return "Auditing of permission and ownership changes is available in the full edition only."; }
    public static string SaveChangesQuestion() { return "Configure auditing on the servers with these settings?"; }
    public static string ScheduledTaskAccessRequired() { return "The scheduled task cannot be opened: apply the settings first, with an account that may use the Task Scheduler."; }
    /// <summary>
    /// Formatted with one argument in {0}, as are the next message and OneOrMoreProblems.
    /// </summary>
    public static string ScheduledTaskFailed() { return "The task could not be scheduled: {0}"; }
    public static string ScheduledTaskManualEntry() { return "The task was scheduled, but its account must be entered in the Task Scheduler by hand: {0}"; }
    public static string ScheduledTaskScheduled() { return "The task has been scheduled."; }
    public static string ScheduledTaskUnscheduled() { return "The task has been unscheduled."; }

    public static string ServerRequired() { return "Add at least one server."; }
    public static string SmtpSettingsRequired() { return "Enter the SMTP server, port, SMTP user and administrators' e-mail addresses."; }
    public static string SaveFolderRequired() { return "Enter the folder the snapshots are saved in."; }
    public static string MonthsRequired() { return "Enter how many months the history is kept."; }
    public static string ItemExists() { return "This server is already in the list."; }
    public static string EmptyItemName() { return "The server name cannot be empty."; }
    public static string ImportTitle() { return "Import the server list"; }
    public static string ExportTitle() { return "Export the server list"; }

    public static string ke() { return "ke"; }
    public static string kx() { return "kx"; }
    public static string jq() { return "jq"; }
    public static string jn() { return "jn"; }
    public static string kw() { return "kw"; }
    public static string ln() { return "ln"; }

    /// <summary>The program's icon (art not in this tree: a blank placeholder).</summary>
    public static Icon AppIcon() { return BlankIcon(); }

    /// <summary>The report window's icon (art not in this tree: a blank placeholder).</summary>
    public static Icon ReportIcon() { return BlankIcon(); }

    /// <summary>
    /// GetHicon makes a separate icon handle, so the icon stays usable after the using block
    /// disposes the bitmap; each call yields a new Icon.
    /// </summary>
    private static Icon BlankIcon()
    {
        // A new Bitmap of this size uses the 32-bit ARGB format with every pixel zero, which is
        // fully transparent, so the icon shows nothing.
        using (Bitmap bitmap = new Bitmap(32, 32))
            return Icon.FromHandle(bitmap.GetHicon());
    }
}
