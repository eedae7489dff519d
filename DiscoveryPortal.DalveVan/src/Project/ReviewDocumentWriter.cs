/*
 * Packages each batch of review documents into three files in a per-job temporary directory: a
 * Parquet load file of their field values, a zip of native files and a zip of extracted text.
 * Process numbers the batch, then writes the three files in that order. It returns them as one
 * file group named by the zero-padded batch number. Subscribers learn of progress through two
 * events: one fires for each native packaged, and the other fires once for each load file written.
 */
using VELMELIA.Communicator;
using VELMELIA.Communicator.Fields;
using VELMELIA.Communicator.Parquet;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DiscoveryPortal.Common;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Native;

namespace DiscoveryPortal.DalveVan.Project;

/// <summary>
/// One instance serves every batch of a job, and all its batches land in the same directory.
/// </summary>
public class ReviewDocumentWriter : IDataProcessor<ReviewTargetDocument[], FileGroup>
{
	private readonly IEnumerable<FieldDefinition> fields;

	private readonly DirectoryPath outputDirectory;

	private readonly CommunicatorParquetWriter parquetWriter;

	/// <summary>
	/// Batch counter shared across calls. Interlocked.Add returns the new value, so the first batch
	/// is 1, and concurrent calls still get distinct numbers and file names.
	/// </summary>
	private int fileNumber = 0;

	public event DocumentPackagedDelegate DocumentPackaged;

	public event LoadFileWriteCompletedDelegate LoadFileWriteCompleted;

	public ReviewDocumentWriter(JobDefinitionId jobDefinitionId, IEnumerable<FieldDefinition> fields)
	{
		// The directory is the temp path joined with the job definition id, so two writers for the
		// same job share one directory.
		this.outputDirectory = DirectoryPath.TempPath().CombineDirectory(new string[] { jobDefinitionId.ToString() });
		this.outputDirectory.EnsureExists();
		this.fields = fields;
		this.parquetWriter = new CommunicatorParquetWriter(this.fields, null);
	}

	public async Task<FileGroup> Process(ReviewTargetDocument[] input)
	{
		// Numbering happens before any file is written, so all three files of a batch carry the
		// same number.
		int batchNumber = Interlocked.Add(ref this.fileNumber, 1);
		FilePath parquetFile = this.WriteParquetFile(batchNumber, input);
		FilePath nativesZip = this.WriteNativeFiles(batchNumber, input);
		FilePath textZip = await this.WriteTextFiles(batchNumber, input);
		// The group name and the file names use the same D8 format: batch 42 gives group 00000042
		// and files 00000042.parquet, 00000042.ntv.zip and 00000042.txt.zip.
		return new FileGroup((FileGroupName)string.Format("{0:D8}", batchNumber), (NativeDirectory)"", new NativeFile[]
		{
			new NativeFile(parquetFile.FullPath),
			new NativeFile(nativesZip.FullPath),
			new NativeFile(textZip.FullPath)
		});
	}

	private FilePath WriteNativeFiles(int fileId, ReviewTargetDocument[] input)
	{
		FilePath filePath = this.outputDirectory.ToFile(new string[] { string.Format("{0:D8}", fileId) + ".ntv.zip" });
		using (Stream stream = filePath.OpenWrite())
		{
			using (ZipArchive zipArchive = new ZipArchive(stream, ZipArchiveMode.Create))
			{
				foreach (ReviewTargetDocument reviewTargetDocument in input)
				{
					FilePath nativeFile = new FilePath(reviewTargetDocument.NativeFileFullPath);
					// Entries are named by the document's NativeFileName, the name its load-file
					// row gives, as text entries are named by TextFileName.
					using (Stream entryStream = zipArchive.CreateEntry(reviewTargetDocument.NativeFileName).Open())
					{
						nativeFile.CopyTo(entryStream);
						// The event fires once per document, after its native bytes are copied
						// into the entry. The delegate is copied to a local first, so the null
						// check and the call see the same handlers.
						DocumentPackagedDelegate documentPackaged = this.DocumentPackaged;
						if (documentPackaged != null)
						{
							documentPackaged(reviewTargetDocument);
						}
					}
				}
			}
		}
		return filePath;
	}

	private FilePath WriteParquetFile(int fileId, ReviewTargetDocument[] input)
	{
		FilePath filePath = this.outputDirectory.ToFile(new string[] { string.Format("{0:D8}", fileId) + ".parquet" });
		using (Stream stream = filePath.OpenWrite())
		{
			this.parquetWriter.Write(stream, input);
			LoadFileWriteCompletedDelegate loadFileWriteCompleted = this.LoadFileWriteCompleted;
			if (loadFileWriteCompleted != null)
			{
				// The count passed is the batch size, one Parquet row per input document.
				loadFileWriteCompleted(input.Length);
			}
			return filePath;
		}
	}

	private async Task<FilePath> WriteTextFiles(int fileId, ReviewTargetDocument[] input)
	{
		FilePath filePath = this.outputDirectory.ToFile(new string[] { string.Format("{0:D8}", fileId) + ".txt.zip" });
		using (Stream stream = filePath.OpenWrite())
		{
			using (ZipArchive zipArchive = new ZipArchive(stream, ZipArchiveMode.Create))
			{
				foreach (ReviewTargetDocument reviewTargetDocument in input)
				{
					ExtractedTextOnDisk textOnDisk;
					// Text on disk is added straight from its file. In-memory text is UTF-8
					// encoded into a new entry. A document whose text is neither kind gets no
					// entry in the text zip.
					if ((textOnDisk = reviewTargetDocument.Text as ExtractedTextOnDisk) != null)
					{
						zipArchive.CreateEntryFromFile(textOnDisk.Path, reviewTargetDocument.TextFileName);
					}
					else
					{
						ExtractedTextInMemory textInMemory;
						if ((textInMemory = reviewTargetDocument.Text as ExtractedTextInMemory) != null)
						{
							using (Stream entryStream = zipArchive.CreateEntry(reviewTargetDocument.TextFileName, CompressionLevel.Optimal).Open())
							{
								using (MemoryStream memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(textInMemory.Contents)))
								{
									await memoryStream.CopyToAsync(entryStream);
								}
							}
						}
					}
				}
			}
		}
		return filePath;
	}
}
