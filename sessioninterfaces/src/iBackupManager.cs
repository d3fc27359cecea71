/*
 * Declares contracts for loading and saving backups, and for a provider that gives its name and
 * lists the paths of the backups it can use.
 */
namespace sessioninterfaces
{
    public interface IBackupManager
    {
        void Load();
        void Save();
    }

	/// <summary>
	/// Defines common interface for backup provider.
	/// </summary>
    public interface IBackupProvider
    {
		/// <summary>
		/// Name of provider. Founded backups compatible with this provider.
		/// </summary>
        string Name();

		/// <summary>
		/// Defines path for available backups.
		/// </summary>
		string[] AvailableBackups();
    }
}
