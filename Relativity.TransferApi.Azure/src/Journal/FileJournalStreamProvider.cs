using System;
using System.IO;
using Relativity.TransferApi.Interfaces.Journal;
using Serilog;

namespace Relativity.TransferApi.Azure.Journal
{
	/// <summary>
	/// Keeps the journal of each transfer in a file named after its correlation id, so a transfer
	/// started again with the same id resumes from what the journal holds.
	/// </summary>
	public class FileJournalStreamProvider : IJournalStreamProvider, IJournalStorageCleaner
	{
		private const string _JOURNAL_EXTENSION = ".journal";
		private readonly ILogger _logger;
		private readonly string _journalDirectory;

		public FileJournalStreamProvider(ILogger logger)
			: this(logger, Path.Combine(Path.GetTempPath(), "Relativity.TransferApi", "Journals"))
		{
		}

		public FileJournalStreamProvider(ILogger logger, string journalDirectory)
		{
			Core.Assertions.RequireNonNull(logger, nameof(logger));
			Core.Assertions.RequireNonNull(journalDirectory, nameof(journalDirectory));
			_logger = logger;
			_journalDirectory = journalDirectory;
		}

		public Stream CreateStream(Guid correlationId)
		{
			Directory.CreateDirectory(_journalDirectory);
			string path = GetJournalPath(correlationId);
			_logger.ForContext("JournalPath", path).Information("Opening the transfer journal.");

			// An existing journal is opened as it is, so the transfer resumes from it.
			return new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
		}

		public void DeleteJournal(Guid correlationId)
		{
			string path = GetJournalPath(correlationId);
			if (File.Exists(path))
			{
				File.Delete(path);
				_logger.ForContext("JournalPath", path).Information("Deleted the transfer journal.");
			}
		}

		public void DeleteJournalsOlderThan(DateTime retentionDate)
		{
			if (!Directory.Exists(_journalDirectory))
			{
				return;
			}

			DateTime retentionDateUtc = retentionDate.ToUniversalTime();
			foreach (string path in Directory.GetFiles(_journalDirectory, "*" + _JOURNAL_EXTENSION))
			{
				if (File.GetLastWriteTimeUtc(path) >= retentionDateUtc)
				{
					continue;
				}

				try
				{
					File.Delete(path);
				}
				catch (IOException ex)
				{
					// A journal still open by a running transfer stays.
					_logger.ForContext("JournalPath", path).Warning(ex, "Could not delete an old transfer journal.");
				}
			}
		}

		private string GetJournalPath(Guid correlationId)
		{
			return Path.Combine(_journalDirectory, correlationId.ToString("D") + _JOURNAL_EXTENSION);
		}
	}
}
