/*
 * Checks that FileBackupManager saves, loads and deletes backups in a folder, and when Collection
 * raises RemoveEvent.
 */
using System.Collections.Generic;
using System.IO;
using sessioninterfaces;
using sessioninterfaces.Collection;
using Xunit;

namespace Security.Tests.SessionInterfaces
{
    public class CollectionTests
    {
        [Fact]
        public void BackupsAreSavedLoadedAndDeleted()
        {
            using (TempDir dir = new TempDir())
            {
                FileBackupManager<List<string>> manager = new FileBackupManager<List<string>>(dir.Path);
                manager.CreateBackup(new List<string> { "srv1", "srv2" });
                manager.Save();
                // Save writes the single backup to one file in the folder.
                Assert.Single(Directory.GetFiles(dir.Path));

                FileBackupManager<List<string>> reader = new FileBackupManager<List<string>>(dir.Path);
                reader.Load();
                CollectionItem<List<string>> item = Assert.Single(reader.Collection);
                // The manager's Load fills Collection, and the item's own Load brings in its
                // stored value before Item is compared.
                item.Load();
                Assert.Equal(new List<string> { "srv1", "srv2" }, item.Item);

                reader.Remove(item);
                // Removing the item and saving again deletes its file.
                reader.Save();
                Assert.Empty(Directory.GetFiles(dir.Path));
            }
        }

        [Fact]
        public void RemoveEventFiresOnlyForItemsThatWereThere()
        {
            Collection<string> collection = new Collection<string>();
            List<string> removed = new List<string>();
            collection.RemoveEvent += (s, e) => removed.Add(e.Element);
            collection.Add("a");
            collection.Add("b");

            // Removing a value that is not there raises nothing, while Clear raises the event once
            // for each element left, here b.
            collection.Remove("absent");
            collection.Remove("a");
            collection.Clear();
            Assert.Equal(new List<string> { "a", "b" }, removed);
        }
    }
}
