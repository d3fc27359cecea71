/*
 * Runs a console walk-through of the session interfaces library: it writes a list of changes as a
 * plain and an archived dump and reads both back, records licensed items for two profiles of one
 * product, counts them two ways and deletes them, enumerates and tests an IP range, reads computer
 * names from a text file, and finally shows the waiting form until a timer closes it. Each step
 * prints its results to the console, and Main returns 0 once every step has finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using sessioninterfaces;
using sessioninterfaces.ChangesManager;
using sessioninterfaces.ComputerCollectionTypes;

namespace SessionInterfacesExample
{
    /// <summary>
    /// Marked Serializable so that a list of these can be written into a change dump and read back;
    /// the public fields carry all of its data.
    /// </summary>
    [Serializable]
    public class ServerChange
    {
        public string Server;
        public string Property;
        public string NewValue;
    }

    public static class Program
    {
        /// <summary>
        /// STAThread is needed because the last step runs a Windows Forms message loop on this
        /// thread.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            // All files of the example go into one folder under the user's temp folder;
            // CreateDirectory does nothing when the folder already exists, so reruns reuse it.
            string dir = Path.Combine(Path.GetTempPath(), "SessionInterfacesExample");
            Directory.CreateDirectory(dir);

            // 1. Save and read a change dump, plain and archived.
            ChangesManager cm = new ChangesManager(dir, eSessionProvider.espSCM);
            List<ServerChange> changes = new List<ServerChange>
            {
                new ServerChange { Server = "srv1", Property = "Service.Spooler.StartMode", NewValue = "Disabled" },
                new ServerChange { Server = "srv2", Property = "Registry.RunOnce", NewValue = "setup.exe" }
            };
            // The first call passes a bare name and the second a file name with the flag set to
            // true for the archived copy; both return the path that was written, and those paths
            // feed the size and IsFileCompressed output below.
            string plain = cm.SaveChanges(changes, "example");
            string packed = cm.SaveChanges(changes, "example-packed.changes", true);
            // The plain dump is read back by the same name it was saved under, while the archived
            // one is read by the full path SaveChanges returned, with an empty second argument.
            List<ServerChange> back = cm.ReadChanges<List<ServerChange>>("example");
            List<ServerChange> backPacked = cm.ReadChanges<List<ServerChange>>(packed, string.Empty);
            Console.WriteLine("ChangesManager: wrote {0} ({1} bytes, compressed: {2}) and {3} ({4} bytes, compressed: {5})",
                Path.GetFileName(plain), new FileInfo(plain).Length, ChangesManager.IsFileCompressed(plain),
                Path.GetFileName(packed), new FileInfo(packed).Length, ChangesManager.IsFileCompressed(packed));
            foreach (ServerChange c in back)
                Console.WriteLine("  read back: {0} {1} = {2}", c.Server, c.Property, c.NewValue);
            Console.WriteLine("  archived copy read back: {0} changes", backPacked.Count);

            // 2. Licence-enforcement counts for two profiles of one product, in the folder the product setup makes.
            Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"EllaVan\Modules"));
            const string product = "SIEXAMPLE";
            LicEnforcementHelper.UpdateActualItemsCount(product, "Profile A", new List<LicensedItem> { new LicensedItem("srv1", "Server"), new LicensedItem("srv2", "Server") });
            // Profile B repeats srv2 in upper case, so the two selectors below can differ:
            // items.Count counts both entries, while the case-insensitive set keeps srv2 and SRV2
            // as one name.
            LicEnforcementHelper.UpdateActualItemsCount(product, "Profile B", new List<LicensedItem> { new LicensedItem("SRV2", "Server"), new LicensedItem("srv3", "Server") });
            int all = LicEnforcementHelper.GetActualItemsForCompCollections(product, items => items.Count);
            int distinct = LicEnforcementHelper.GetActualItemsForCompCollections(product, items =>
            {
                HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (LicensedItem item in items) names.Add(item.Name);
                return names.Count;
            });
            Console.WriteLine("LicEnforcementHelper: {0} licensed items in all, {1} distinct servers", all, distinct);
            // The profiles are deleted by profile name alone, and the count printed next shows
            // what the helper still returns for the product afterwards.
            LicEnforcementHelper.DeleteActualItemsForMO("Profile A");
            LicEnforcementHelper.DeleteActualItemsForMO("Profile B");
            Console.WriteLine("  after deleting both profiles: {0}", LicEnforcementHelper.GetActualItemsForCompCollections(product, items => items.Count));

            // 3. Enumerate an IP range across an octet boundary.
            IPRange range = new IPRange(new byte[] { 10, 0, 0, 254 }, new byte[] { 10, 0, 1, 1 });
            List<string> addresses = new List<string>();
            // The cast picks the non-generic enumerator, so each element comes back as object and
            // foreach casts it to IP.
            foreach (IP ip in (IEnumerable)range)
                addresses.Add(ip.ToString());
            Console.WriteLine("IPRange {0}: valid {1}, {2} addresses: {3}; contains 10.0.1.0: {4}",
                range, range.Validate(), addresses.Count, string.Join(", ", addresses.ToArray()),
                range.Contains(new IP(new byte[] { 10, 0, 1, 0 })));

            // 4. Read a computer list from a text file.
            string listFile = Path.Combine(dir, "servers.txt");
            // The list holds an empty line, a name with surrounding spaces and a fully qualified
            // name, so the printed count and names show how the source treats each of them.
            File.WriteAllLines(listFile, new[] { "srv1", "", "  srv2  ", "srv3.corp.local" });
            FilePathSource source = new FilePathSource(listFile);
            string error;
            bool valid = source.Validate(out error);
            List<string> servers = source.GetItems(true, false);
            Console.WriteLine("FilePathSource {0}: valid {1}, {2} computers: {3}", source.ToStringEx(), valid, servers.Count, string.Join(", ", servers.ToArray()));

            // 5. Show the waiting form for a moment.
            Application.EnableVisualStyles();
            using (WaitingForm form = new WaitingForm())
            {
                form.DescriptionText = "Collecting snapshots...";
                form.ShowCancel = true;
                bool cancelled = false, wasVisible = false, cancelShown = false;
                // Clicking Cancel only sets a flag; nothing clicks during the example, so
                // cancelled is printed as it stands when the form closes.
                form.CancelClicked += delegate { cancelled = true; };
                // A Windows Forms timer ticks on the UI thread, so its handler can read and close
                // the form directly.
                Timer timer = new Timer { Interval = 1500 };
                timer.Tick += delegate
                {
                    // Stopped first so the handler runs only once.
                    timer.Stop();
                    // Visible and ShowCancel are read before Close, since once closed the form is
                    // no longer visible.
                    wasVisible = form.Visible;
                    cancelShown = form.ShowCancel;
                    form.Close();
                };
                // Starting the timer on Shown makes the 1.5 second delay count from when the form
                // is on screen, not from when it was built.
                form.Shown += delegate { timer.Start(); };
                // Run blocks until the form closes, so the line after it prints the values
                // captured in the Tick handler.
                Application.Run(form);
                Console.WriteLine("WaitingForm: visible {0} showing \"{1}\", cancel button {2}, cancelled: {3}",
                    wasVisible, form.DescriptionText, cancelShown ? "shown" : "hidden", cancelled);
            }
            return 0;
        }
    }
}
