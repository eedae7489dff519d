/*
 * Turns a processed document into ExceptionItem records for the analyzing activity. The document's
 * own recorded errors are converted first. Conditional checks then add a record for encryption
 * that was not undone. When the case enables conditional analysis exceptions, they also add
 * records for zero size, missing content, an unidentified type, executable or library content, and
 * timestamps outside any usable date range. Every record points at the file through one path built
 * from the output directory and the document's name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VELMELIA.GenUtils.Extensions;
using IXVARO.Dps;
using IXVARO.Eda.Models;
using IXVARO.EdaData;
using IXVARO.EdaData.Exceptions;
using IXVARO.FileIdentification;

namespace IXVARO.Eda.Processes.Analysis
{
	internal static class AnalyzerExceptions
	{
		/// <summary>
		/// Bit masks that are tested against the document's ContentFlags.
		/// </summary>
		private const uint ContainsExecutableFlag = 0x4000;
		private const uint IsLibraryFlag = 0x800;

		internal static List<ExceptionItem> ExceptionsFromItem(IEdaCase parentCase, DpsDocument item, string directory, int agentInstanceId, int sourceId, int inventoryId)
		{
			var exceptions = new List<ExceptionItem>();
            if (item.Exceptions.Count > 0)
            {
                foreach (var errItem in item.Exceptions)
                {
                    var exception = errItem.ToExceptionItem(agentInstanceId, sourceId, inventoryId, GetFileRef(item, directory));
                    exceptions.Add(exception);
                }
			}
			// Conditional records are added after the document's own errors, even when it has
			// none.
			exceptions.AddRange(ConditionalExceptionsFromItem(parentCase, item, directory, agentInstanceId, sourceId, inventoryId));
			
			return exceptions;
		}

		private static List<ExceptionItem> ConditionalExceptionsFromItem(IEdaCase parentCase, DpsDocument item, string directory, int agentInstanceId, int sourceId, int inventoryId)
		{
			var exceptions = new List<ExceptionItem>();

			// The encryption check runs whatever the conditional analysis setting is. It is filed
			// as Investigate during EDA processing and as Corrupt otherwise, and its message is
			// the document's encryption notes when they are not blank.
			if (item.IsEncrypted == true & !item.IsDecrypted)
			{
				EdaExceptionCategory category;
				if (parentCase.Properties.IsEdaProcessing)
				{
					category = EdaExceptionCategory.Investigate;
				}
				else
				{
					category = EdaExceptionCategory.Corrupt;
				}
				
				exceptions.Add(NewConditionalProcessingException(
					GetFileRef(item, directory), 
					agentInstanceId,
					sourceId,
					inventoryId,
					category,
					EdaExceptionType.ConditionalUnsupportedEncrypted, 
					string.IsNullOrWhiteSpace(item.EncryptionNotes) ? "File is encrypted." : item.EncryptionNotes
				));
			}

			if (parentCase.Properties.ExceptionsForConditionalAnalysis)
			{
				// A zero-length file that was extracted by its parent is not reported.
				if (item.Size == 0 && !item.AppliedProcesses.HasFlag(SubProcessFlags.ExtractedByParent))
				{
					exceptions.Add(NewConditionalProcessingException(
						fileRef: GetFileRef(item, directory),
						agentInstanceId: agentInstanceId,
						sourceId: sourceId,
						inventoryId: inventoryId,
						category: EdaExceptionCategory.Investigate,
						type: EdaExceptionType.ConditionalZeroSize,
						message: "0 Byte File."
					));
				}

				// Reported only when content extraction was attempted, so unprocessed documents
				// with no content are skipped.
				if (item.HasValidContent == false && item.SubProcessState(SubProcessFlags.Content) != SubProcessStates.Unprocessed)
				{
					var msg = item.IsEncrypted == true
						? "File contains no content due to encryption."
						: "Eligible file contained no content.";

					exceptions.Add(NewConditionalProcessingException(
						fileRef: GetFileRef(item, directory),
						agentInstanceId: agentInstanceId,
						sourceId: sourceId,
						inventoryId: inventoryId,
						category: EdaExceptionCategory.Investigate,
						type: EdaExceptionType.ConditionalNoContent,
						message: msg
					));
				}

				if (item.FileType == WellKnownFileType.Unknown && item.SubProcessState(SubProcessFlags.Identify) == SubProcessStates.Failure)
				{
					exceptions.Add(NewConditionalProcessingException(
						fileRef: GetFileRef(item, directory),
						agentInstanceId: agentInstanceId,
						sourceId: sourceId,
						inventoryId: inventoryId,
						category: EdaExceptionCategory.Investigate,
						type: EdaExceptionType.ConditionalUnknownType,
						message: "File type could not be identified."
					));
				}

				// The executable flag counts only when the file's category is not None, while the
				// library flag counts on its own.
				if (((item.ContentFlags & ContainsExecutableFlag) == ContainsExecutableFlag && item.FileCat != FileCategory.None)
					|| (item.ContentFlags & IsLibraryFlag) == IsLibraryFlag)
				{
					exceptions.Add(NewConditionalProcessingException(
						fileRef: GetFileRef(item, directory),
						agentInstanceId: agentInstanceId,
						sourceId: sourceId,
						inventoryId: inventoryId,
						category: EdaExceptionCategory.Investigate,
						type: EdaExceptionType.ConditionalIsExecutable,
						message: "File appears to be an executable or library."
					));
				}

				var timestamps = AnalyzerFilters.GetFilterableTimeStamps(item);
				
				// Raised when the document has timestamps but every one is at or before the case's
				// MinDateFilter, or not before the current UTC time. A document with no timestamps
				// gets no warning.
				if(timestamps.Any() && !AnalyzerFilters.ContainsValidDateRangeFilterTimeStamp(timestamps, parentCase.Properties.MinDateFilter))
				{
					exceptions.Add(NewConditionalProcessingException(
						fileRef: GetFileRef(item, directory),
						agentInstanceId: agentInstanceId,
						sourceId: sourceId,
						inventoryId: inventoryId,
						category: EdaExceptionCategory.Investigate,
						type: EdaExceptionType.ConditionalDateWarning,
						message: "File contained timestamps outside of any possible date range filters already defined or that will be defined."
					));
				}
			}
			return exceptions;
		}
		
		/// <summary>
		/// Every conditional record uses the analyzing activity, and detail defaults to an empty
		/// string.
		/// </summary>
		private static ExceptionItem NewConditionalProcessingException(string fileRef, int agentInstanceId, int sourceId, int inventoryId, EdaExceptionCategory category, EdaExceptionType type, string message, string detail = "")
		{
			return new ExceptionItem
			{
				AgentInstanceId = agentInstanceId,
				SourceId = sourceId,
				InventoryId = inventoryId,
				Activity = Activities.Analyzing,
				Category = category,
				ExceptionType = type,
				FileRef = fileRef,
				Message = message,
				Detail = detail
			};
		}

		private static string GetFileRef(DpsDocument item, string directory)
		{
			// Uses the composite name, or the file title when the composite name is null or empty.
			return directory.CombinePathSafe(string.IsNullOrEmpty(item.CompositeName) ? item.FileTitle : item.CompositeName);
		}
	}
}
