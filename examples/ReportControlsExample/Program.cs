/*
 * Builds a throwaway repository in a temporary folder, then drives the two controls on one form
 * the way a user would and reports what happened on the console. PrepareRepository writes two
 * sessions; the Shown handler loads them into the viewer, selects the first session and clicks
 * Generate, while a timer watches for the save dialog and presses its accept button. After the
 * form closes, the checkbox state is written back into the profile's configuration and the folder
 * is removed. The exit code becomes 0 only when an HTML report turned up in the repository.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EllaVanLib.DataBase;
using EllaVanLib.DataBase.SC;
using SCMLib;
using SCMLib.EventAnalysis.Streams;
using SCMLib.Forms;
using SCMLib.ServerAnalysis;
using SCMLib.ServerSessions;
using SCMLib.TaskInfo.Version2;
using CTaskInfo = SCMLib.TaskInfo.Version2.CTaskInfo;

/// <summary>
/// Plays a host program of SCMLib's controls: prepares a repository with two sessions of this
/// machine (the second with a changes file), shows the audit settings of the profile and the
/// report viewer on one form, picks the range and presses Generate, answering the save dialog
/// the way a user would. Prints what it saw; with a file name as argument it also saves a
/// screenshot of the screen there.
/// </summary>
internal static class Program
{
    /// <summary>
    /// Windows Forms and its common dialogs need a single-threaded apartment.
    /// </summary>
    [STAThread]
    private static int Main(string[] args)
    {
        // A new folder named by a fresh GUID on each run keeps one run from seeing another run's
        // sessions or reports.
        string repos = Path.Combine(Path.GetTempPath(), "report-controls-" + Guid.NewGuid().ToString("N"));
        CTaskInfo ti = PrepareRepository(repos);
        string shot = args.Length > 0 ? Path.GetFullPath(args[0]) : null;
        Environment.CurrentDirectory = repos; // where the save dialog proposes the report
        int exit = 1;

        Application.EnableVisualStyles();
        Form form = new Form { Text = "Report controls example", ClientSize = new Size(440, 520) };
        ServerConfigSettingsUserControl settings = new ServerConfigSettingsUserControl { Location = new Point(10, 10) };
        ChangeViewerUserControl viewer = new ChangeViewerUserControl { Location = new Point(10, 330) };
        form.Controls.Add(settings);
        form.Controls.Add(viewer);

        settings.CheckBoxStateChangedEvent += () => Console.WriteLine("audit settings changed");
        settings.InitializeServerConfigSettingsUserControl(!Globals.m_bFullVersion);
        settings.InitializeCheckBoxState(ti.Configuration);

        // The work runs in Shown, so the form is visible and its controls exist before data is
        // loaded and clicks are simulated; if InitializeData fails, the form closes and exit stays
        // 1.
        form.Shown += delegate
        {
            if (!viewer.InitializeData(ti))
            {
                form.Close();
                return;
            }
            // Find with searchChildren set to true also searches nested controls; indexing [0]
            // throws when no control has that name.
            ComboBox servers = (ComboBox)viewer.Controls.Find("cbServerList", true)[0];
            ComboBox from = (ComboBox)viewer.Controls.Find("cbfrom", true)[0];
            Console.WriteLine("servers: " + string.Join(", ", servers.Items.Cast<object>()));
            Console.WriteLine("sessions: " + string.Join(", ", from.Items.Cast<object>()));
            from.SelectedIndex = 0; // first session, "Next:" = the second

            // If Generate opens a modal save dialog, PerformClick does not return until that
            // dialog closes; a Forms timer still ticks inside the dialog's message loop, and that
            // is how AnswerSaveDialog reaches the dialog.
            Timer answer = new Timer { Interval = 300 };
            answer.Tick += delegate { AnswerSaveDialog(form, answer); };
            answer.Start();
            viewer.btnGenerate.PerformClick();

            // Only the top level of repos is searched, and the first .html file found is used.
            string report = Directory.GetFiles(repos, "*.html").FirstOrDefault();
            Console.WriteLine("report: " + (report ?? "none"));
            if (report != null)
            {
                string html = File.ReadAllText(report);
                // Both paths were written into the second session's changes file, so each one is
                // expected to appear in the report.
                foreach (string path in new[] { "Service://Spooler", "Service://NewSvc" })
                    Console.WriteLine("  {0}: {1}", path, html.Contains(path) ? "listed" : "missing");
                exit = 0;
            }
            if (shot != null)
                Screenshot(shot);
            form.Close();
        };
        Application.Run(form);

        // Runs after Application.Run returns, that is, after the form has closed.
        settings.SaveCheckBoxState(ti.Configuration);
        Console.WriteLine("audit flags saved: " + string.Join(", ", ti.Configuration.Audit.Flags));
        // Cleanup ignores only IOException, for example a file that is still open; any other
        // exception propagates.
        try { Directory.Delete(repos, true); } catch (IOException) { }
        return exit;
    }

    /// <summary>Presses the accept button of the save dialog once it is open.</summary>
    private static void AnswerSaveDialog(Form main, Timer timer)
    {
        // ToArray takes a copy first, so forms that open or close while the loop runs do not
        // disturb the enumeration.
        foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
        {
            // The first visible form that is neither the main form nor a progress form is taken as
            // the save dialog.
            if (f == main || !f.Visible || f.GetType().Name.Contains("ProgressBarF"))
                continue;
            IButtonControl accept = f.AcceptButton;
            Console.WriteLine("save dialog: " + f.Text);
            // The timer stops before the click so the dialog is answered only once; when there is
            // no AcceptButton, the timer still stops and nothing is clicked.
            timer.Stop();
            if (accept != null)
                accept.PerformClick();
            return;
        }
    }

    private static void Screenshot(string file)
    {
        Rectangle screen = Screen.PrimaryScreen.Bounds;
        using (Bitmap bmp = new Bitmap(screen.Width, screen.Height))
        {
            using (Graphics g = Graphics.FromImage(bmp))
                g.CopyFromScreen(screen.Location, Point.Empty, screen.Size);
            bmp.Save(file, System.Drawing.Imaging.ImageFormat.Png);
            Console.WriteLine("screenshot: " + file);
        }
    }

    /// <summary>Profile "Example" with two closed sessions of localhost; the second holds two changes.</summary>
    private static CTaskInfo PrepareRepository(string repos)
    {
        CTaskInfo ti = new CTaskInfo();
        ti.strLocalSavePath = repos;
        ti.profileName = "Example";
        string dir = ServerSessionHelper.GetServerSessionDir(repos, ti.profileName, "localhost", Globals.Edition);
        // If today is day D, the sessions start at 08:00 UTC on D-2 and on D-1, so both lie in the
        // past.
        DateTime first = DateTime.UtcNow.Date.AddDays(-2).AddHours(8);
        foreach (DateTime start in new[] { first, first.AddDays(1) })
        {
            BaseNode node = new BaseNode();
            node.ServerData.ServerName = "localhost";
            DataSaver saver = new DataSaver(dir, node, ti.profileName, Globals.Edition);
            // Session is read, edited and assigned back, so the new StartTime reaches the saver
            // whether Session is a value type or a reference type.
            var session = saver.Session;
            session.StartTime = start;
            saver.Session = session;
            if (start != first)
            {
                Accumulator<SCChangeElem> changes = new Accumulator<SCChangeElem>(Path.Combine(dir, "changes.sccrch"));
                // Each change is stamped 3 or 2 hours before the second session starts (05:00 and
                // 06:00 on D-1), so it falls between the two sessions.
                changes.Write(Change("Service://Spooler", ChangeType.Modified, "DOM\\alice", start.AddHours(-3), new SCChangeDetails("Start Mode", "Auto", "Manual")));
                changes.Write(Change("Service://NewSvc", ChangeType.Added, "DOM\\bob", start.AddHours(-2), new SCChangeDetails("Path", null, "C:\\new.exe")));
                // The accumulator is closed before its file is handed to the saver.
                changes.Close();
                saver.AddChangesFile(new ChangesFile(changes));
            }
            saver.CloseSession();
            saver.SaveSession(true);
        }
        return ti;
    }

    private static SCChangeElem Change(string path, ChangeType type, string who, DateTime when, SCChangeDetails detail)
    {
        SCChangeElem e = new SCChangeElem();
        e.strObjectPath = path;
        e.strObjectType = "Service";
        e.ctChangeType = type;
        // Maps the account to the time of its change; e.when holds the same time.
        e.hWhoChanged[who] = when;
        e.when = when;
        e.arrDetails.Add(detail);
        return e;
    }
}
