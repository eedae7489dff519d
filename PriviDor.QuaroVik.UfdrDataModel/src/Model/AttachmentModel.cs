/*
 * Builds an attachment record from one XML model element, then ties it to an entry inside a UFDR
 * archive so its bytes can be streamed out. ReadXmlAttachments walks a parent element and yields
 * each child that ReadXmlToObject parses successfully. ResolveArchive must run next: it keeps the
 * UfdrFile, tries to map the file id to a local path, asks the archive to locate the entry, and
 * copies the entry's index, sizes, times and CRC into the model. Extract relies on the archive
 * stored by ResolveArchive, so calling it before ResolveArchive throws.
 */
using PriviDor.QuaroVik.ExtensionLibrary;
using PriviDor.QuaroVik.FileSystems;
using PriviDor.QuaroVik.FileSystems.Cellebrite;
using PriviDor.QuaroVik.FileSystems.Interfaces;
using PriviDor.QuaroVik.UfdrDataModel.Configuration;
using PriviDor.QuaroVik.UfdrDataModel.Interfaces;
using VELMELIA.Logging;
using IXVARO.SevenZipUtils.SevenZipLib;
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using static PriviDor.QuaroVik.FileSystems.UfdrFile;

namespace PriviDor.QuaroVik.UfdrDataModel.Model
{
    public class AttachmentModel : ICellebriteModelIdentifier, ICellebriteModelConverter, IAttachment
    {
        public string ModelId { get; set; } = string.Empty;
        public string ModelCommunicationType { get; set; } = "Attachment";
        public int AttachmentNumber { get; set; }
        public string FileId { get; set; } = string.Empty;
        public string LocalPath { get; set; } = string.Empty;
        public string ContentType { get; set; } = string.Empty;
        public string Title { get; set; } = string.Empty;
        public string Url { get; set; } = string.Empty;
        /// <summary>
        /// Assigned only in LoadArchiveInfo, as the entry CRC in eight lowercase hex digits, so it
        /// stays empty until an archive entry is found.
        /// </summary>
        public string IdentityHash { get; private set; } = string.Empty;
        public string OriginalFileName { get; set; } = string.Empty;
        public string OriginalExtractedPath { get; set; } = string.Empty;
        public override string ToString() => $"{ModelCommunicationType}<{ModelId}:IDX({Index}):AN({AttachmentNumber}):FID({FileId})" +
                                                $":CT({ContentType}):LEN({SourceLength}):T({Title})" +
                                                $":URL({Url}):FN({FileName})>";

        public int Index { get; private set; } = -1;  //we don't know the index at this time, just store the original name & extracting later
        public string ArchivePath { get; private set; } = string.Empty;
        public long SourceLength { get; set; } = 0;
        
        /// <summary>
        /// Uses the archive path first, then the original file name, then the extracted path, so
        /// before resolution it shows the XML names and afterwards the name inside the archive.
        /// </summary>
        public string FileName => StringEx.Coalesce(ArchivePath.SafeFileName(), OriginalFileName.SafeFileName(), OriginalExtractedPath.SafeFileName());
        /// <summary>
        /// Unlike FileName, this comes only from ArchivePath, so it reflects the resolved archive
        /// entry and not the names read from XML.
        /// </summary>
        public string Extension => ArchivePath.SafeFileExtension();
        public ulong Size { get; private set; }
        public ulong PackedSize { get; private set; }
        public DateTime LastWriteTime { get; private set; } = DateTime.MinValue;
        public DateTime CreationTime { get; private set; } = DateTime.MinValue;
        public DateTime LastAccessTime { get; private set; } = DateTime.MinValue;
        public CellebriteFileLookupAlgorithms FileResolution { get; set; }
        /// <summary>
        /// ResolveArchive adds bits here with |= and nothing clears them, so calling it twice
        /// merges flags from both calls.
        /// </summary>
        public LocationResolutions LocationFlags { get; private set; }

        public UfdrResponse ArchiveStatus { get; private set; } = UfdrResponse.Default;

        public Exception? ArchiveException { get; private set; } = null;

        private UfdrFile? localUfdr = null;

        /// <summary>
        /// Copies the located entry's metadata into the model and both stores the outcome in
        /// ArchiveStatus and returns it; a null entry leaves every metadata property at its default
        /// and yields NotFound.
        /// </summary>
        private UfdrResponse LoadArchiveInfo(SevenZipEntry? attachmentEntry)
        {

            if (attachmentEntry == null)
            {
                Log.Debug($"Failed to resolve " +
                          $"{nameof(OriginalFileName)}({OriginalFileName}), " +
                          $"{nameof(OriginalExtractedPath)}({OriginalExtractedPath}) " +
                          $"for {ToString()}");
                return ArchiveStatus = UfdrResponse.NotFound;
            }

            var att = attachmentEntry.Value;

            Index = att.Index;
            ArchivePath = att.FileName;
            Size = att.Size;
            PackedSize = att.PackedSize;
            LastWriteTime = att.LastWriteTime;
            CreationTime = att.CreationTime;
            LastAccessTime = att.LastAccessTime;
            // Example: a CRC of 255 is written as 000000ff.
            IdentityHash = att.Crc.ToString("x8");
            return ArchiveStatus = UfdrResponse.Processed;
        }

        /// <summary>
        /// Streams the entry at Index into outputStream through the archive kept by ResolveArchive;
        /// Index stays -1 if resolution found no entry.
        /// </summary>
        public void Extract(System.IO.Stream outputStream)
        {
            if (localUfdr == null)
            {
                throw new System.IO.InvalidDataException($"Ufdr is not initialized.");
            }
            localUfdr.ExtractIndex(Index, outputStream);
        }

        /// <summary>
        /// Reads the id and file_id attributes, then each child field keyed by its name attribute
        /// compared in upper case, ignoring unknown names. Cancellation reaches the caller, while
        /// any other exception is logged, kept in ArchiveException and reported as
        /// ExceptionProcessing.
        /// </summary>
        public UfdrResponse ReadXmlToObject(XElement modelElement, CellebriteChunkFile chunkFile, UfdrOptions options, System.Threading.CancellationToken processCancel)
        {
            if (modelElement == null)
            {
                LogEx.Error("Attachment xml is null");
                return UfdrResponse.NoInputFromCaller;
            }

            try
            {
                ModelId = modelElement.SafeAttribute("id").StripCharactersForDAT();
                FileId = modelElement.SafeAttribute("file_id").StripCharactersForDAT();
                foreach (var field in modelElement.Elements())
                {
                    processCancel.ThrowIfCancellationRequested();
                    var tag = field.SafeAttribute("name").ToUpper();
                    var value = field.SafeMultiLineValue("value");
                    switch (tag)
                    {
                        case "ATTACHMENT_EXTRACTED_PATH":
                            OriginalExtractedPath = value.StripCharactersForDAT();
                            break;
                        case "CONTENTTYPE":
                            ContentType = value.StripCharactersForDAT();
                            break;
                        case "DATA":
                            // The source length is parsed as a long; a missing value counts as 0,
                            // while a non-numeric one throws and sends the whole record down the
                            // exception path.
                            var fileLength = field.ParseXmlDataField("source", "length");
                            SourceLength = long.Parse(fileLength ?? "0");
                            break;
                        case "FILENAME":
                            OriginalFileName = value.StripCharactersForDAT();
                            break;
                        case "TITLE":
                            Title = value.StripCharactersForDAT();
                            //if the title is the filename, blank it out.
                            if (!string.IsNullOrEmpty(Title) && !string.IsNullOrEmpty(OriginalFileName) && OriginalFileName.SafeFileName() == Title)
                            {
                                // The check uses OriginalFileName as read so far, so it only takes
                                // effect when the FILENAME field comes before TITLE among the
                                // child elements.
                                Title = "";
                            }
                            break;
                        case "URL":
                            Url = value.StripCharactersForDAT();
                            break;
                    }
                }
                return UfdrResponse.Processed;
            }
            catch (System.OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                LogEx.Exception(ex, ToString());
                ArchiveException = ex;
                return UfdrResponse.ExceptionProcessing;
            }
        }

        /// <summary>
        /// Lazy: nothing is parsed until the result is enumerated. The counter advances for every
        /// child, including ones that fail to parse, so each AttachmentNumber keeps its position
        /// among siblings and the yielded numbers can have gaps, e.g. 1 and 3 when the second child
        /// fails.
        /// </summary>
        public static IEnumerable<AttachmentModel> ReadXmlAttachments(XElement attachmentsElement, CellebriteChunkFile chunkFile, UfdrOptions options, System.Threading.CancellationToken processCancel)
        {
            int iAttachmentNumber = 1;
            foreach (var record in attachmentsElement.Elements())
            {
                AttachmentModel attachment = new()
                {
                    AttachmentNumber = iAttachmentNumber++,
                };
                if (attachment.ReadXmlToObject(record, chunkFile, options, processCancel) == UfdrResponse.Processed)
                {
                    yield return attachment;
                }
            }
        }

        /// <summary>
        /// A null UfdrFile throws before any state changes. A file id that parses as a GUID sets
        /// FileIdPresent, and a hit in TaggedFilesMap replaces LocalPath before the lookup, so
        /// LocateAttachment receives the mapped path. Flags from the lookup are merged whether or
        /// not an entry was found.
        /// </summary>
        public void ResolveArchive(UfdrFile ufdr)
        {
            localUfdr = ufdr ?? throw new InvalidOperationException("Ufdr is not initialized.");

            if (!string.IsNullOrEmpty(FileId) && Guid.TryParse(FileId, out Guid fileGuid))
            {
                LocationFlags |= LocationResolutions.FileIdPresent;
                if (ufdr.TaggedFilesMap.TryGetValue(fileGuid, out string? localPath))
                {
                    LocationFlags |= LocationResolutions.FileIdMappedToLocalPath;
                    LocalPath = localPath;
                }
            }
            
            var localResolved = ufdr.LocateAttachment(OriginalFileName, LocalPath, OriginalExtractedPath, FileResolution);

            LocationFlags |= localResolved.LocationFlags;
            if (!localResolved.ArchiveEntry.HasValue)
            {
                LogEx.Error($"Failed to resolve " +
                            $"{nameof(OriginalFileName)}({OriginalFileName}) " +
                            $"for {ToString()}");
                // On a miss the archive stays stored, but Index, the sizes, times and IdentityHash
                // keep their defaults.
                ArchiveStatus = UfdrResponse.NotFound;
                return;
            }

            ArchiveStatus = LoadArchiveInfo(localResolved.ArchiveEntry);
        }




    }
}
