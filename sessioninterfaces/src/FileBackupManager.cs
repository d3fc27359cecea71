/*
 * Holds backup items of T, naming each new backup through an IBackupProvider, which is a
 * BackupDateTimeProvider when only a path is given. Load replaces the items with those the
 * provider lists. Save commits pending changes by walking the shadow state kept by the base
 * manager. Call Load or CreateBackup first, then Save.
 */
using sessioninterfaces.Collection;
using System.Collections.Generic;
namespace sessioninterfaces
{
	public class FileBackupManager<T> : CollectionManager<CollectionItem<T>>, ICollectionManager<Collection<CollectionItem<T>>>
	{
		#region Fields
		IBackupProvider provider;
		#endregion Fields

		#region Constructor

		public FileBackupManager(string path)
		{
			provider = new BackupDateTimeProvider(path);
		}
		public FileBackupManager(IBackupProvider provider)
		{
			this.provider = provider;
		}

		#endregion Constructor

		#region Methods
		///<summary>Create a new backup with the given contents and mark it to be saved in the collection.</summary>
		///<seealso cref="Save"/>
		public void CreateBackup(T contents)
		{
			// The backup's name comes from the provider at the moment of the call.
			this.Collection.Add(new CollectionItem<T>(provider.Name(), contents));
		}

		///<summary>Loads the collection of items from the available backups.
		///All previous state is lost.
		///</summary>
		public void Load()
		{
			Collection.Clear();//clear the previous items
			shadow.Clear();//remove the state
			string[] filenames = provider.AvailableBackups();//retrieve more names from persistence
			foreach(string name in filenames)
			{
				try
				{
					// A name whose item cannot be built is skipped, so one bad backup does not
					// stop the load.
					Collection.Add(new CollectionItem<T>(name));
				}
				catch
				{
				}
			}
		}

		///<summary>Commit the collection of item changes.
		///<remarks>Any collection item in the added state will call their Save(persistence) method; items in the removed state are deleted.</remarks>
		///</summary>
		public new void Save()
		{
			foreach(KeyValuePair<CollectionItem<T>, State> pair in shadow)
			{
				// Only Removed and Added entries act; items in any other state are left untouched.
				if(pair.Value == State.Removed)
				{
					pair.Key.Delete();
				}
				if(pair.Value == State.Added)
				{
					pair.Key.Save();
				}
			}
		}
		#endregion Methods
	}

}
