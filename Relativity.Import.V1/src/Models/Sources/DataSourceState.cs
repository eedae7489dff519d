namespace Relativity.Import.V1.Models.Sources
{
	/// <summary>
	/// Shares several numbers with ImportState (Scheduled 22, Inserting 25, Failed 40, Completed
	/// 50) but is a separate enum.
	/// </summary>
	public enum DataSourceState
	{
		/// <summary>
		/// Unknown can occur if the DataSourceState aren;t set or if a data source is read before configuring its DataSourceState
		/// </summary>
		Unknown = 0,
		/// <summary>
		/// When a data source containing the import file is created, it will be in new state
		/// </summary>
		New = 10,
		/// <summary>
		/// DataSource has been scheduled to be imported
		/// </summary>
		Scheduled = 22,
		/// <summary>
		/// DataSource has been modified and is ready to be scheduled to be inserted
		/// </summary>
		PendingInserting = 24,
		/// <summary>
		/// DataSource is being imported
		/// </summary>
		Inserting = 25,
		/// <summary>
		/// User has decided to cancel importing this DataSource
		/// </summary>
		Canceled = 30,
		/// <summary>
		/// DataSource import has not been successful and thew whole data source has failed to import
		/// </summary>
		Failed = 40,
		/// <summary>
		/// DataSource import has not been successful but has had some errors
		/// </summary>
		CompletedWithItemErrors = 45,
		/// <summary>
		/// Already importedted
		/// </summary>
		Completed = 50
	}
}
