/*
 * Drains the case's file-delete queue for this agent: Execute takes batches sized by the case
 * properties, deletes each entry's path, dequeues the whole batch and logs the running total.
 * Delete resolves relative paths, expands wildcard file names and removes directory trees, and it
 * swallows its own errors, so every fetched item is dequeued whether or not its delete worked.
 * Cancellation is checked only between batches, and any exception outside Delete ends the run and
 * is kept in LastException.
 */
namespace IXVARO.Eda.Processes.Admin
{
	#region Usings
	using VELMELIA.Logging;
	using IXVARO.Eda.Models;
	using IXVARO.Eda.Models.CaseModels.Operations;
	using IXVARO.EdaData.Queues;
	using System.IO;
	using IXVARO.EdaData.Exports;
	using IXVARO.EdaData;
	using IXVARO.IxvaroInterop;

	using VELMELIA.GenUtils.Windows;
	using System.Collections.Generic;
	using System;
	using System.Linq;
	using VELMELIA.GenUtils.Extensions;

	#endregion

	public class FileDeleteProcessor : AgentProcessorBase
	{
		IxvaroCase _ixvaroCase;
		/// <summary>
		/// Running total for this run; a deleted directory, a single file and each file matched by
		/// a wildcard each count as one.
		/// </summary>
		int deleteCount = 0;

		public override void Execute()
		{
			try
			{
				Log.Info("Beginning delete.");
				IFileDeleteQueueModel fileDeleteQueue = EdaCase.FileDeleteQueueModel;

				ICollection<FileDeleteQueueItem> batch;

				while ((batch = fileDeleteQueue.GetBatch(EdaCase.Properties.FileDeleteBatchSize, AgentUid)).Count > 0)
				{
					foreach (FileDeleteQueueItem item in batch)
					{
						Delete(item.DeleteType, item.Path);
					}

					fileDeleteQueue.DequeueAll(batch);
					Log.Info($"Batch completed, total files deleted: {deleteCount:N0}");

					// Checked after the batch is dequeued, so a cancel never leaves already
					// processed items in the queue.
					if (IsCancelled())
					{
						break;
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error($"An error occurred attempting to deleting files. {ex.ToLogMessage()}");
				LastException = ex;
			}
			finally
			{
				Log.Info($"FileDelete process {(IsCancelled() ? "was canceled" : LastException != null ? "failed" : "completed")}");
			}
		}

		static void DeleteFile(string file)
		{
			// File.Delete throws on read-only files, so the attribute is cleared first.
			file.TryRemoveReadOnlyAttribute();
			File.Delete(file);
		}

		void Delete(FileDeleteType deleteType, string path)
		{
			if (string.IsNullOrWhiteSpace(path)) return;
			try
			{
				// Eda paths resolve against the case home; any other type resolves against the IXVARO
				// case folder, which needs an active IXVARO export.
				if (path.IsRelativePath())
				{
					path = deleteType == FileDeleteType.Eda
						? Path.Combine(EdaCase.HomeDir, path)
						: Path.Combine(GetIxvaroCase().HomeDirectory, path);
				}

				Log.Debug($"Deleting: {path}");
				// The wildcard is matched only in the file-name part and only at the top level of
				// its directory; a path ending in tmp\*.txt deletes each .txt file directly inside
				// tmp.
				if (path.Contains("*"))
				{
					var directory = path.GetDirectoryNameSafe();
					var filePattern = path.GetFileNameSafe();

					var files = Directory.EnumerateFiles(directory, filePattern);
					foreach (var file in files)
					{
						DeleteFile(file);
						deleteCount++;
					}
				}
				else if (File.GetAttributes(path).HasFlag(System.IO.FileAttributes.Directory))
				{
					Directory.Delete(path, true);
					deleteCount++;
				}
				else
				{
					DeleteFile(path);
					deleteCount++;
				}
			}
			catch (Exception ex) when (ex is FileNotFoundException || ex is DirectoryNotFoundException)
			{
				Log.Debug(ex.Message);
			}
			catch (Exception ex)
			{
				Log.Error($"Error deleting {path}{Environment.NewLine}{ex.ToLogMessage()}");
			}
		}

		/// <summary>
		/// Opens the IXVARO case once per processor and reuses it; it throws IxvaroIntegrationException
		/// when there is no active IXVARO export or its case INI is missing.
		/// </summary>
		IxvaroCase GetIxvaroCase()
		{
			if (_ixvaroCase == null)
			{
				var export =  EdaCase.ExportModel.GetActiveExport();
				if ((export == null) || (export.Type != ExportType.IXVARODirect))
				{
					throw new IxvaroIntegrationException("Failed to get IXVARO Direct Export.");
				}

				var iniFile = export.GetExportConfig().IxvaroCaseIni;
				if (string.IsNullOrWhiteSpace(iniFile) || !File.Exists(iniFile))
					throw new IxvaroIntegrationException($"IXVARO case INI does not exist at [{iniFile}].");

				_ixvaroCase = new IxvaroIntegration().CaseManager.Open(iniFile, null);	
			}
			return _ixvaroCase;
		}
	}
}
