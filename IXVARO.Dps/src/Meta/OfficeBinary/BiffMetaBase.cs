/*
 * Base for readers of binary OLE Office files: ExtractMetadata opens a stream over the working
 * file and optional buffer, marks the document compound when any nested storage shows an
 * embedding, rewinds the stream and passes it to the subclass's ExtractBiffMetadata. The date
 * check is narrowed so that fixed Excel and PowerPoint timestamps count as missing values.
 */
using System;
using System.IO;
using VELMELIA.GenUtils.Windows;
using Independentsoft.IO.StructuredStorage;
using IXVARO.Dps.Compound;
using IXVARO.FileIdentification;
using Stream = System.IO.Stream;

namespace IXVARO.Dps.Meta.OfficeBinary
{
	public abstract class BiffMetaBase : MetadataMapperBase, IMetadataFormat
	{
		//http://support.microsoft.com/kb/224351
		public static readonly DateTime PptMagicLastModified = new(2003, 4, 7, 20, 47, 14, DateTimeKind.Utc);
		public static readonly DateTime ExcelMagicCreated = new(1996, 10, 14, 23, 33, 28, DateTimeKind.Utc);

		/// <summary>
		///	Extract the metadata from the provided office binary contents and assign it to the target
		/// </summary>
		/// <param name="inputStream">A valid OLE file stream</param>
		/// <param name="target">The document to update</param>
		/// <param name="metadataFlag"></param>
		public abstract void ExtractBiffMetadata(Stream inputStream, DpsDocument target, MetadataFlags metadataFlag);
		public void ExtractMetadata(DpsDocument target, MetadataFlags metadatFlag, byte[] buffer = null)
		{
			using (Stream inputStream = FileExtensions.OpenRead(target.WorkingFile, buffer, 8096))
			{
				try
				{
					target.IsCompound = IsCompound(inputStream);
				}
				catch (Exception e)
				{
					// A stream that cannot be parsed as a compound file does not stop extraction;
					// the failure is recorded on the document, which is then treated as having no
					// embeddings.
					target.Exceptions.Add(new ContentExtractonException("Unable to determine status of OLE embedded objects", e));
					target.IsCompound = false;
				}

				// IsCompound has already read from the stream, so without this rewind the subclass
				// would start reading mid-file.
				inputStream.Seek(0, SeekOrigin.Begin); //reset the stream for metaext!

				ExtractBiffMetadata(inputStream, target, metadatFlag);
			}
		}

		public virtual bool IsCompound(Stream inputStream)
		{
			var file = new CompoundFile(inputStream);

			// Only storages under the root are inspected, so streams that sit directly in the root
			// never make the file compound.
			foreach (DirectoryEntry entry in file.Root.DirectoryEntries)
			{
				var structStor = entry as Storage;
				if (structStor == null)
					continue;

				if (IsCompound(structStor))
					return true;
			}

			return false;
		}

		private bool IsCompound(Storage stg)
		{
			// The walk is depth-first: a storage counts if its own entries show an embedding
			// method, otherwise each child storage is searched, and the first hit ends the walk.
			EmbeddingMethods embeddingMethod = CompoundExpanderBase.DetectEmbeddingMethod(stg.DirectoryEntries, "");

			//check the directory for the typical ole microsoft directory
			if (embeddingMethod != EmbeddingMethods.None)
			{
				return true;
			}

			foreach (DirectoryEntry entry in stg.DirectoryEntries)
			{
				if (entry is Storage && IsCompound(entry as Storage))
				{
					return true;
				}
			}

			return false;
		}

		#region Virtual Member Implementations
		protected override bool IsValidDateTime(DpsDocument target, string fieldName, DateTime dateTime)
		{
			bool timestampsNotSupported;

			switch (target.OfficeCategory)
			{
				case OfficeCategory.Excel:
					// For example, an Excel document whose Created value is exactly 1996-10-14
					// 23:33:28 UTC is rejected here, while the same value in LastMod falls through
					// to the OfficeDocMinDate check.
					timestampsNotSupported = dateTime == ExcelMagicCreated && fieldName == "Created";
					break;
				case OfficeCategory.PowerPoint:
					timestampsNotSupported = dateTime == PptMagicLastModified && fieldName == "LastMod";
					break;
				default:
					timestampsNotSupported = false;
					break;
			}

			if (timestampsNotSupported)
			{
				return false;
			}

			return dateTime >= OfficeDocMinDate;
		}
		#endregion
	}
}
