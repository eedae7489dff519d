using System;
using System.IO;

using VELMELIA.Logging;
using Independentsoft.IO.StructuredStorage;
using IXVARO.FileIdentification;
using IXVARO.Dps.Compound;
using NPOI.HPSF;
using Stream = System.IO.Stream;

namespace IXVARO.Dps.Meta.OfficeBinary
{
	/// <summary>
	/// Fallback reader for legacy files: tries the mapper, then reads the summary property streams
	/// directly.
	/// </summary>
	internal class BiffGenericMeta : BiffMetaBase
	{
		/// <summary>
		///	Extracts the metadata from the provide compound file initially by using the internal manager then falling back to the external one.
		/// </summary>
		/// <param name="inputStream">A valid OLE file stream</param>
		/// <param name="target">The document to update</param>
		/// <param name="metadataFlag"></param>
		public override void ExtractBiffMetadata(Stream inputStream, DpsDocument target, MetadataFlags metadataFlag)
		{
			var succeeded = false;
			if (target.IsEncrypted == null)
			{
				// Unknown encryption is assumed false here, since no check is made in this class.
				target.IsEncrypted = false; //be certain to set the local..
			}

			//this file processor expects the compound file to on the file system..
			try
			{
				// For this category the mapper is skipped and only the property streams are read.
				if (target.OfficeCategory != OfficeCategory.ExcelOpenXMLFormat)
				{
					var memoryStream = inputStream as MemoryStream;
					succeeded = memoryStream != null
						? ExtractMetadataMapper(target, metadataFlag, memoryStream.ToArray())
						: ExtractMetadataMapper(target, metadataFlag);
				}
			}
			catch (Exception e)
			{
				Log.Warning("Error extracting Biff metadata from " + target.FullPath + ". " + e.ToLogMessage());
			}

			try
			{
				if (!succeeded)
				{
					// Runs only when the mapper failed or was skipped, so its values never
					// overwrite mapper results.
					ExtractOfficeBinaryPropertyStreams(target, new CompoundFile(inputStream));
				}
			}
			catch (InvalidFileFormatException e)
			{
				//file engine may have missidentified this file..
				Log.Warning("Error extracting Biff binary property streams from " + target.FullPath + ", may be mis-identified by the FileEngine. " +
							e.ToLogMessage());
			}
			catch (Exception e)
			{
				Log.Warning("Error extracting Biff binary property streams from " + target.FullPath + ". " + e.ToLogMessage());
				throw;
			}
		}

		//this is the native implementation of metaext
		private void ExtractOfficeBinaryPropertyStreams(DpsDocument item, CompoundFile f)
		{
			DocumentSummaryInformation docSummaryProps = null;
			SummaryInformation summaryProps = null;

			// Either property stream can be absent; each missing one leaves its related fields
			// untouched.
			var summary = f.Root.DirectoryEntries[SummaryInformation.DEFAULT_STREAM_NAME] as Independentsoft.IO.StructuredStorage.Stream;
			var docSummary = f.Root.DirectoryEntries[DocumentSummaryInformation.DEFAULT_STREAM_NAME] as Independentsoft.IO.StructuredStorage.Stream;
			if (summary != null)
				summaryProps = PropertySetFactory.Create(summary.GetStream()) as SummaryInformation;
			if (docSummary != null)
				docSummaryProps = PropertySetFactory.Create(docSummary.GetStream()) as DocumentSummaryInformation;

			AssignOfficeBinaryMetadata(item, summaryProps, docSummaryProps);
		}

		private void AssignOfficeBinaryMetadata(DpsDocument target, SummaryInformation summaryProps, DocumentSummaryInformation docSummaryProps)
		{
			if (summaryProps != null)
			{
				// Missing string properties become empty strings, clearing any earlier value.
				target.Title = summaryProps.Title ?? string.Empty;
				target.Author = summaryProps.Author ?? string.Empty;
				target.LastAuthor = summaryProps.LastAuthor ?? string.Empty;
				target.Program = summaryProps.ApplicationName ?? string.Empty;
				target.Comments = summaryProps.Comments ?? string.Empty;
				target.Subject = summaryProps.Subject ?? string.Empty;
				target.Keywords = summaryProps.Keywords ?? string.Empty;
				target.Template = summaryProps.Template ?? string.Empty;

				int tempInt;
				if (int.TryParse(summaryProps.RevNumber ?? string.Empty, out tempInt))
					target.Revision = tempInt;

				//might as well update these here if they're ok.
				UpdateDocDates(target, summaryProps.CreateDateTime ?? new DateTime(), summaryProps.LastSaveDateTime ?? new DateTime());

				DateTime lastPrint;
				if (ValidateDateTime(summaryProps.LastPrinted, target, "LastPrint", out lastPrint))
				{
					target.LastPrint = lastPrint;
				}
			}

			if (docSummaryProps != null)
			{
				target.Categories = docSummaryProps.Category ?? string.Empty;
				target.Company = docSummaryProps.Company ?? string.Empty;
			}
		}
	}
}
