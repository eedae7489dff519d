using System;
using System.IO;

using Aspose.Cells;
using VELMELIA.Logging;
using IXVARO.Dps.Decryption;

namespace IXVARO.Dps.Meta.OfficeBinary
{
	/// <summary>
	/// Reads legacy Excel files through the mapper, checking encryption with Aspose first and
	/// falling back to the generic compound-file reader.
	/// </summary>
	public class BiffExcelMeta : BiffMetaBase
	{
		private readonly ExcelDecryptor _decryptor;

		/// <summary>
		/// The Aspose license is applied once per process, before any workbook is opened.
		/// </summary>
		static BiffExcelMeta()
		{
			using (Stream streamStr = Util.GetAsposeLicenseStream())
			{
				new License().SetLicense(streamStr);
			}
		}

		public BiffExcelMeta()
		{
			_decryptor = new ExcelDecryptor();
		}

		public override void ExtractBiffMetadata(Stream inputStream, DpsDocument target, MetadataFlags metadataFlags)
		{
			Workbook asposeDoc = null;

			//always check if the target is encrypted, the format provider might not always get set properly
			if (target.IsEncrypted == null)
			{
				//if we don't know whether or not this doc is encrypted, we'll have to spend the cycles to find out here
				//it's possible the FormatProvider is broken and unable to determine whether or not this file is encrypted.
				target.IsEncrypted = _decryptor.IsEncrypted(inputStream, out asposeDoc);
				//if we're encrypted, free the Aspose Workbook if we get it (it's possible the above call has failed, it doesn't handle strong encryption)
				if (target.IsEncrypted ?? true)
				{
					asposeDoc?.Dispose();
					return;
				}
			}
			//dispose the doccie if we created it.
			asposeDoc?.Dispose();

			// The encryption check may have read the stream, so it is rewound before extraction.
			inputStream.Seek(0, SeekOrigin.Begin);

			/*
			At first glance, it appears the extractor is reading the entire buffer then again reading the
			original stream.  Since we have enough memory concious to copy the entire buffer in memory, we'll take advantage of that.
			Streams, while efficient, just don't seem to offer the same performance characteristics as a fully in memory
			operation.
			 */
			try
			{
				var memoryStream = inputStream as MemoryStream;
				if (memoryStream != null)
				{
					ExtractMetadataMapper(target, metadataFlags, memoryStream.ToArray());
				}
				else
				{
					ExtractMetadataMapper(target, metadataFlags);
				}
			}
			catch (TimeoutException tex)
			{
				// Timeouts are wrapped and rethrown rather than retried with the generic reader.
				throw new Exception("Timeout occurred performing metadata extraction from " + target.FullPath + ".", tex);
			}
			catch (Exception e)
			{
				Log.Warning("Error extracting Biff metadata from " + target.FullPath + ". " + e.ToLogMessage());
				TryGenericBiffExtraction(inputStream, target, metadataFlags);
			}
		}

		/// <summary>
		/// The generic reader's errors are wrapped with the file path and rethrown to the caller.
		/// </summary>
		private void TryGenericBiffExtraction(Stream inputStream, DpsDocument target, MetadataFlags metadataFlag)
		{
			try
			{
				inputStream.Seek(0, SeekOrigin.Begin);
				var biffMeta = new BiffGenericMeta();
				biffMeta.ExtractBiffMetadata(inputStream, target, metadataFlag);
			}
			catch (Exception e)
			{
				throw new Exception("Error extracting Biff metadata from " + target.FullPath + ".", e);
			}
		}

		/// <summary>
		/// Sets hidden-sheet, hidden-row-or-column and comment flags in one pass; each flag stops
		/// its own search once true.
		/// </summary>
		private void DetectHiddenRows(DpsDocument target, WorksheetCollection worksheets)
		{
			var hasHiddenRowsCols = false;
			var hasHiddenSheets = false;
			var hasComments = false;

			foreach (Worksheet worksheet in worksheets)
			{
				if (!hasComments)
				{
					if (worksheet.Comments.Count > 0)
					{
						hasComments = true;
						target.HasComments = true;
					}
				}
				//skip this check if we already have positive hits
				//this check is an order of magnitude faster and already calculated for us.
				if (!worksheet.IsVisible)
				{
					// Hidden sheets are not searched for hidden rows or columns.
					hasHiddenSheets = true;
					continue;
				}

				//stupid designer made us check every cell to see if the row is hidden, make this optimization worth while.
				if (hasHiddenRowsCols)
				{
					continue;
				}

				// Only columns and rows up to the last one holding data are checked, so hidden
				// empty columns or rows beyond that are not detected.
				for (var col = 0; col <= worksheet.Cells.MaxDataColumn; col++)
				{
					if (!worksheet.Cells.Columns[col].IsHidden) { continue; }
					hasHiddenRowsCols = true;
					break;
				}

				if (hasHiddenRowsCols)
				{
					continue;
				}
				for (var row = 0; row <= worksheet.Cells.MaxDataRow; row++)
				{
					if (!worksheet.Cells.Rows[row].IsHidden)
					{
						continue;
					}

					hasHiddenRowsCols = true;
					break;
				}
			}

			target.HasHiddenSheets = hasHiddenSheets;
			target.HasHiddenRowsCols = hasHiddenRowsCols;
			target.HasComments = hasComments;
		}

		private void ExtractExtendedMetadata(DpsDocument target, Workbook asposeDoc)
		{
			DetectHiddenRows(target, asposeDoc.Worksheets);
			target.HasTrackedChanges = asposeDoc.HasRevisions;
		}
	}
}
