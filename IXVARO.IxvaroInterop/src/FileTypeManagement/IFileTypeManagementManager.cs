namespace IXVARO.IxvaroInterop.FileTypeManagement
{
	/// <summary>
	/// Use GetMigrationStatus to decide whether Create, Migrate or Open is needed for a connection
	/// string.
	/// </summary>
	public interface IFileTypeManagementManager
	{
		FileTypeManager Create(string connectionString);

		/// <summary>
		/// Opens FTM with default connection string and version
		/// </summary>
		FileTypeManager Open();

		FileTypeManager Open(string connectionString);

		MigrationStatus GetMigrationStatus(string connectionString);

		void Migrate(string connectionString);
	}
}
