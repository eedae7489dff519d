namespace Relativity.TransferApi.Interfaces.Journal
{
	using System;

	/// <summary>
	/// Deletes journals from journal storage.
	/// </summary>
	public interface IJournalStorageCleaner
	{
		/// <summary>
		/// Deletes journal based on its correlation id.
		/// </summary>
		/// <param name="correlationId">Unique identifier of a journal, its a correlation id of a transfer operation.</param>
		void DeleteJournal(Guid correlationId);

		/// <summary>
		/// Deletes all journals that are older that provided retention date.
		/// </summary>
		/// <param name="retentionDate">Retention date.</param>
		void DeleteJournalsOlderThan(DateTime retentionDate);
	}
}
