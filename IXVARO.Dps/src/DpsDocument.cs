/*
 * Models one node in a tree of documents being processed, where a root file's Parent is null and
 * each child (archive entry, mail item, communication, attachment, image entry, compound part)
 * points to the document it came out of. Several values are worked out from the Parent chain on
 * first read and then cached: Depth, CompositeName, CompositeUri and OriginatorCat. Parent must
 * therefore be set before any of them is read, because later changes to the chain are not picked
 * up unless the cached value is assigned directly. The New... factory methods build children
 * through the internal parent constructor, which copies filter state and the compound-child flag.
 * Their dates come from the entry when it has a valid one and otherwise from the parent, and
 * DateSource records which.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXVARO.FileIdentification;
using IXVARO.EdaData;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Windows;

namespace IXVARO.Dps
{
    public class DpsDocument
    {
        /// <summary>
        /// Returned by FileTitle when no title was set and OriginalFile is empty.
        /// </summary>
        public const string UnkownFileTitle = "[Unknown]";

        /// <summary>
        /// Joins one level's part to its parent's in CompositeName and CompositeUri; a root "a.zip"
        /// with a child titled "b.txt" and no EmbeddedPath gives "a.zip?b.txt", assuming the escape
        /// leaves both names unchanged.
        /// </summary>
        private const string CompositeDelimiter = "?";
        /// <summary>
        /// Placed between an image volume name and a file path in forensic image locators; volume
        /// "V1" with path "x.doc" gives "V1:\\x.doc".
        /// </summary>
        private const string CompositeVolumeDelimiter = ":\\\\";

        /// <summary>
        /// Gets or sets the type of the file (Attachment, Main Email, Stand-Alone Document, etc.).
        /// </summary>
        public virtual DpsItemSuperTypes SuperType { get; set; }
        /// <summary>
        /// The path to the original file.
        /// </summary>
        public string OriginalFile { get; set; }
        /// <summary>
        /// Path built from the nearest document in the chain, starting with this one, whose
        /// OriginalFile is not blank, plus this document's composite name.
        /// </summary>
        public string FullPath
        {
            get
            {
                var original = this.OriginalFile;
                // The loop body is empty: the condition stops at the first non-blank OriginalFile
                // or when the chain runs out, and the iterator takes the next ancestor's
                // OriginalFile and then steps up one level.
                for (var current = this.Parent;
                        string.IsNullOrWhiteSpace(original) && current != null;
                        original = current.OriginalFile, current = current.Parent) { }

                // Only the directory of the found file is used, because CompositeName already
                // begins with the root's own title and carries every level below it.
                return original.GetDirectoryNameSafe().CombinePathSafe(this.CompositeName);
            }
        }
        /// <summary>
        /// Cached composite name; a null or whitespace value counts as not yet built, so assigning
        /// a blank string makes the next read rebuild it.
        /// </summary>
        private string _compositeName;
        /// <summary>
        /// Composite name of file based on path from the pre-processed file... Used to make a new unique file name.
        /// </summary>
        public string CompositeName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_compositeName))
                {
                    // Each level contributes its EmbeddedPath joined to its FileTitle through
                    // AddBackslash, or just the FileTitle when there is no embedded path.
                    string name = !string.IsNullOrWhiteSpace(this.EmbeddedPath) ? this.EmbeddedPath.AddBackslash() + this.FileTitle : this.FileTitle;
                    name = UriNavigator.EscapeCompositePart(name);
                    // Reading the parent's CompositeName builds and caches every ancestor's name
                    // first, so the result lists the levels from the root down.
                    if (this.Parent != null)
                        _compositeName = this.Parent.CompositeName + CompositeDelimiter + name;
                    else
                        _compositeName = name;
                }
                return _compositeName;
            }
            set
            {
                _compositeName = value;
            }
        }
        /// <summary>
        /// Cached composite URI; unlike the name cache, only null means not yet built, so an empty
        /// string stays cached.
        /// </summary>
        private string _compositeUri;
        /// <summary>
        /// Composite uri of the file used to reconstruct it and 
        /// open a stream to it during later processing stages.
        /// </summary>
        public string CompositeUri
        {
            get
            {
                if (_compositeUri == null)
                {
                    // Roots always get an empty URI, and so does any document whose Depth was set
                    // to 0 directly, even if it has a Parent.
                    if (this.Depth == 0 || this.Parent == null)
                        _compositeUri = "";
                    else
                    {
                        string name = UriNavigator.EscapeCompositePart(UriNavigator.GetCompositeUriPart(this));
                        // A root's child finds its parent's URI empty, so its own part starts the
                        // chain with no leading delimiter: root "", child part "5" gives "5", and
                        // a grandchild with part "a" gives "5?a".
                        if (!string.IsNullOrWhiteSpace(this.Parent.CompositeUri))
                            _compositeUri = this.Parent.CompositeUri + CompositeDelimiter + name;
                        else
                            _compositeUri = name;
                    }
                }
                return _compositeUri;
            }
            set
            {
                _compositeUri = value;
            }
        }
        /// <summary>
        /// Gets or sets the file that contains the current document in its parent's temporary processing location.
        /// Used when restarting a process.
        /// </summary>
        public DpsDocument Parent { get; set; }
        /// <summary>
        /// First choice in WorkingFile when not blank.
        /// </summary>
        public string CachedContainerPath { get; set; }
        /// <summary>
        /// Uri string pointing to a file that is located on the local file system, using -1 to signify 
        /// Universal Metadata
        /// </summary>
        public string UriLocator { get; set; }
        public string Md5 { get; set; }
        public string Sha1 { get; set; }

        /// <summary>
        /// Path of the file inside an archive or mail store
        /// </summary>
        public string EmbeddedPath { get; set; }
        public bool? IsEncrypted { get; set; }
        public bool IsDecrypted { get; set; }
        public Decryptors Decryptor { get; set; }
        public string Password { get; set; }
        public string EncryptionNotes { get; set; }
        /// <summary>
        /// Used in archive locators, in UpdatePassword and in default attachment titles.
        /// </summary>
        public int EmbedOffset { get; set; }

        public int FileContentExcludeFilter { get; set; }  //Used to tell file processing when and what to hash

        /// <summary>
        /// Raw flag words with no meaning given to their bits here.
        /// </summary>
        public UInt32 PlatformFlags { get; set; }
        public UInt32 ContentFlags { get; set; }
        public UInt32 StorageFlags { get; set; }
        /// <summary>
        /// Second choice in WorkingFile; DeleteTempFile removes the file but leaves this path set.
        /// </summary>
        public string TempFile { get; set; }    
        public bool IsCompound { get; set; }
        public bool IsCompoundChild { get; set; }
        internal dtSearch.Engine.TypeId DtSearchFileTypeOverride { get; set; }
        public Dps.ContainerProgress.IContainerProgress ContainerProgress { get; set; }
        public string Content { get; set; }
        public string ContentStorage { get; set; }
        public long ContentSize { get; set; }
        public string ContentHeaders { get; set; }
        public bool HasValidContent { get; set; }
        public bool HasImages { get; set; }
        public bool IsContentInStorage { get; set; }
        public bool IsReanalyzedDoc { get; set; }
        public bool IsIncorrectBitness { get; set; }

        /// <summary>
        /// Both filter values are copied from the parent when a child is constructed.
        /// </summary>
        public FilterFlags FiltersApplied { get; set; }
        public FilterFlags FiltersHit { get; set; }
        /// <summary>
        /// Set true by the mail, Outlook and communication factories.
        /// </summary>
        public bool Mapped { get; set; }
        public bool Verified { get; set; }

        public int FileType { get; set; }
        public string FileTypeDesc { get; set; }
        public string MimeType { get; set; }
        public string DocExt { get; set; }
        public bool? IsSuspectExt { get; set; }
        public string Title { get; set; }
        public string Author { get; set; }
        public string Program { get; set; }
        public string Comments { get; set; }
        public string Subject { get; set; }
        public string Keywords { get; set; }
        /// <summary>
        /// Factories copy the parent's Created and LastMod when the entry has no valid date of its
        /// own.
        /// </summary>
        public DateTime Created { get; set; }
        public string Company { get; set; }
        public string Template { get; set; }
        public int Revision { get; set; }
        public DateTime LastSaved { get; set; }
        public DateTime LastMod { get; set; }
        public DateTime LastPrint { get; set; }
        public string Categories { get; set; }
        public string LastAuthor { get; set; }
        public int SourceId { get; set; }
        public string FsTitle { get; set; }
        public string FsSubject { get; set; }
        public string FsCategory { get; set; }
        public string FsKeywords { get; set; }
        public string FsComments { get; set; }
        public string FsSource { get; set; }
        public string FsAuthor { get; set; }     //We do not use this
        public int FsRevision { get; set; }      //We do not use this
        /// <summary>
        /// Filled from the file-system times given to NewForensicImageItemEntry.
        /// </summary>
        public DateTime FsCreated { get; set; }
        public DateTime FsLastMod { get; set; }
        public DateTime FsLastAccessed { get; set; }
        /// <summary>
        /// Archive Compressed File Size
        /// </summary>
        public long CompressedSize { get; set; }
        /// <summary>
        /// Archive File Comment
        /// </summary>
        public string ArchiveCommment { get; set; }
        public long Size { get; set; }
        /// <summary>
        /// Set by the path constructors (empty through the one-argument form); stays null after the
        /// parameterless constructor.
        /// </summary>
        public string Uuid { get; set; }
        public FileCategory FileCat { get; set; }
        public OfficeCategory OfficeCategory { get; set; }
        public bool? HasComments { get; set; }
        public bool? HasTrackedChanges { get; set; }
        public bool? HasHiddenRowsCols { get; set; }
        public bool? HasHiddenSheets { get; set; }
        public bool? HasHiddenSlides { get; set; }
        public bool? HasSpeakerNotes { get; set; }  //Powerpoint speaker notes
        public bool? HasHiddenText { get; set; }

        /// <summary>
        /// FileCategory of the mailstore this file was mapped from.
        /// </summary>
        public FileCategory MailStoreCat { get; set; }
        /// <summary>
        /// File to read for this document, in this order: cached container path, temp file,
        /// extracted native file, and finally OriginalFile, which is returned even when empty.
        /// </summary>
        public string WorkingFile
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(this.CachedContainerPath)) return this.CachedContainerPath;
                if (!string.IsNullOrWhiteSpace(this.TempFile)) return this.TempFile;
                if (!string.IsNullOrWhiteSpace(this.ExtractedNativeFilePath)) return this.ExtractedNativeFilePath;
                return this.OriginalFile;
            }
        }

        /// <summary>
        /// Holds the identifier data passed to NewOutlookEntryFromDataString.
        /// </summary>
        public string AdditionalData { get; set; }

        /// <summary>
        /// Cached originator category; an assigned value takes precedence over the walk up the
        /// chain.
        /// </summary>
        private FileCategory? _originatorCat;
        /// <summary>
        /// The root file category of the document that this item stems from.
        /// Example: The original document of a ".txt" attachment on an email embedded in a ".pst" would be a 
        ///     FileCategory.Mail, since it was embedded within a mailstore in the original document. Likewise, when
        ///     retrieving the OriginatorCat of a ".txt" file coming straight out of a ".zip", it would retrieve a 
        ///     FileCategory.Archive, since that was the original document which lead to the current file's existence.
        /// </summary>
        public FileCategory OriginatorCat
        {
            get
            {
                if (!_originatorCat.HasValue)
                {
                    // A root reports Unknown whatever its own FileCat is.
                    if (this.Depth == 0)
                        _originatorCat = FileCategory.Unknown;
                    else
                    {
                        // Walks up to the nearest ancestor with Depth 0; this requires every
                        // document with Depth above 0 to have a Parent, including ones whose Depth
                        // was assigned directly.
                        var parent = this.Parent;
                        while (parent.Depth > 0)
                            parent = parent.Parent;

                        // Cached after the first read, so later changes to the root's FileCat are
                        // not seen.
                        _originatorCat = parent.FileCat;
                    }
                }
                return _originatorCat.Value;
            }
            set
            {
                _originatorCat = value;
            }
        }
        /// <summary>
        /// Parent's category, or Unknown for a root.
        /// </summary>
        public FileCategory ParentFileCat
        {
            get
            {
                if (this.Parent != null) return Parent.FileCat;
                return FileCategory.Unknown;
            }
        }
        public SubProcessFlags AppliedProcesses { get; set; }

        /// <summary>
        /// Created on first read, so Exceptions never returns null unless null is assigned.
        /// </summary>
        private List<DpsProcessExceptionBase> _exceptions;
        public List<DpsProcessExceptionBase> Exceptions
        {
            get
            {
                if (_exceptions == null) _exceptions = new List<DpsProcessExceptionBase>();
                return _exceptions;
            }
            set
            {
                _exceptions = value;
            }
        }
        public List<IXVARO.Dps.Meta.CustomProp> CustomProps { get; set; }

        /// <summary>
        /// Any recorded exception for a process wins over its applied flag, so a process that ran
        /// but also logged an exception reports Failure.
        /// </summary>
        public SubProcessStates SubProcessState(SubProcessFlags process)
        {
            if (this.Exceptions.Count > 0)
            {
                // HasFlag requires every bit of process to be present: an exception tied to
                // Content|Hash matches a query for Content. Passing None matches any exception,
                // and with no exceptions it reports Success.
                var exceptionAffectingProcess = this.Exceptions.Exists(e => e.AssociatedProcess.HasFlag(process));
                if (exceptionAffectingProcess) return SubProcessStates.Failure;
            }

            if (this.AppliedProcesses.HasFlag(process)) return SubProcessStates.Success;
            return SubProcessStates.Unprocessed;
        }

        private string _fileTitle;
        public string FileTitle
        {
            get
            {
                // Only null or empty triggers the fallback, so a whitespace title is returned
                // unchanged; otherwise the file name of OriginalFile is used, or "[Unknown]" when
                // that is empty too.
                if (string.IsNullOrEmpty(this._fileTitle))
                {
                    if (!String.IsNullOrEmpty(this.OriginalFile)) return this.OriginalFile.GetFileNameSafe();
                    else return UnkownFileTitle;
                }
                else return this._fileTitle;
            }
            set { this._fileTitle = value; }
        }
        /// <summary>
        /// Cached depth; it is computed from the parent's depth, or taken from an assigned value.
        /// </summary>
        private int? _depth;
        public int Depth
        {
            get
            {
                if (!_depth.HasValue)
                {
                    // Recurses through the parent, caching each ancestor's depth on the way: root
                    // 0, child 1, grandchild 2.
                    if (this.Parent == null) _depth = 0;
                    else _depth = this.Parent.Depth + 1;
                }
                return _depth.Value;
            }
            set { _depth = value; }
        }
        /// <summary>
        /// Records where Created and LastMod came from: the entry itself, a forensic image, or the
        /// parent.
        /// </summary>
        public DocDateSource DateSource { get; set; }
        /// <summary>
        /// Third choice in WorkingFile.
        /// </summary>
        public string ExtractedNativeFilePath { get; set; }

        /// <summary>
        /// Phone numbers from a UFDR source extraction, doesn't need to be serialized
        /// </summary>
        public ICollection<string> UfdrPhoneNumbers { get; set; }

        //Extractor Custom Tags
        public string Custodian { get; set; }

        /// <summary>
        /// Gives an empty Uuid.
        /// </summary>
        public DpsDocument(string filePath) : this(filePath, string.Empty) { }
        /// <summary>
        /// Chaining to the parameterless constructor sets all string defaults before OriginalFile
        /// and Uuid are assigned.
        /// </summary>
        public DpsDocument(string filePath, string uuid)
            : this()
        {
            this.OriginalFile = filePath;
            this.Uuid = uuid;
        }

        /// <summary>
        /// A child starts with its parent's FiltersApplied, FiltersHit and IsCompoundChild; factory
        /// initializers run after this and can override them. A null parent gives a root.
        /// </summary>
        internal DpsDocument(DpsDocument parent) : this()
        {
            this.Parent = parent;
            if (parent != null)
            {
                this.FiltersApplied = this.Parent.FiltersApplied;
                this.FiltersHit = this.Parent.FiltersHit;
                this.IsCompoundChild = this.Parent.IsCompoundChild;
            }
        }

        /// <summary>
        /// Never null, starts empty, and cannot be replaced.
        /// </summary>
        public ICollection<DpsDocument> Chunks { get; } = new List<DpsDocument>();

        /// <summary>
        /// Sets the listed text properties to empty and creates CustomProps; properties not set
        /// here, such as Uuid, DocExt and Custodian, start as null.
        /// </summary>
        public DpsDocument()
        {
            this.ContentStorage = string.Empty;
            this.AppliedProcesses = SubProcessFlags.None;
            this.CachedContainerPath = string.Empty;
            this.OriginalFile = string.Empty;
            this.TempFile = string.Empty;
            this.Password = string.Empty;
            this.UriLocator = string.Empty;
            this.EmbeddedPath = string.Empty;
            this.Md5 = string.Empty;
            this.Sha1 = string.Empty;
            this.FileTypeDesc = string.Empty;
            this.MimeType = string.Empty;
            this.Content = string.Empty;
            this.Password = string.Empty;
            this.EncryptionNotes = string.Empty;
            this.ContentHeaders = string.Empty;
            this.Title = string.Empty;
            this.Author = string.Empty;
            this.Program = string.Empty;
            this.Comments = string.Empty;
            this.Subject = string.Empty;
            this.Keywords = string.Empty;
            this.Company = string.Empty;
            this.Template = string.Empty;
            this.Categories = string.Empty;
            this.LastAuthor = string.Empty;
            this.Company = string.Empty;
            this.FsTitle = string.Empty;
            this.FsSubject = string.Empty;
            this.FsCategory = string.Empty;
            this.FsKeywords = string.Empty;
            this.FsComments = string.Empty;
            this.FsSource = string.Empty;
            this.AdditionalData = string.Empty;
            this.CustomProps = new List<Meta.CustomProp>();
        }

        /// <summary>
        /// Clears extracted text but leaves ContentHeaders and the Content flag in AppliedProcesses
        /// in place, unlike ResetContentFields.
        /// </summary>
        public void ClearContentFields()
        {
            this.ContentSize = 0;
            this.Content = string.Empty;
            this.ContentStorage = string.Empty;
            this.HasValidContent = false;
            this.IsContentInStorage = false;
        }

        /// <summary>
        /// Any failure is only logged as a warning and never thrown; TempFile keeps its path, so
        /// WorkingFile can still return it afterwards.
        /// </summary>
        public void DeleteTempFile()
        {
            try
            {
                if (!string.IsNullOrEmpty(this.TempFile) && System.IO.File.Exists(this.TempFile))
                    System.IO.File.Delete(this.TempFile);
            }
            catch (Exception e)
            {
                VELMELIA.Logging.Log.Warning("[DpsDocument.DeleteTempFile Exception] - " + e.ToString());
            }
        }

        /// <summary>
        /// Undoes content extraction completely, including its applied flag and headers, so
        /// SubProcessState later reports Content as Unprocessed when no exception names it.
        /// </summary>
        internal void ResetContentFields()
        {
            // The XOR runs only when the flag is set, so it can only clear it: Content|Hash
            // becomes Hash, and Hash alone stays Hash.
            if ((this.AppliedProcesses & SubProcessFlags.Content) == SubProcessFlags.Content)
                this.AppliedProcesses ^= SubProcessFlags.Content;
            this.Content = string.Empty;
            this.ContentSize = 0;
            this.HasValidContent = false;
            this.ContentStorage = string.Empty;
            this.IsContentInStorage = false;
            this.ContentHeaders = string.Empty;
        }

        /// <summary>
        /// Copies this document's mapped properties into a new DpsEmail through the static
        /// AutoMapper API, registering the map on each call, and then forces SuperType to Email.
        /// </summary>
        public DpsEmail NewEmailFromFile()
        {
            AutoMapper.Mapper.CreateMap<DpsDocument, DpsEmail>();
            var email = AutoMapper.Mapper.Map<DpsDocument, DpsEmail>(this);
            email.SuperType = DpsItemSuperTypes.Email;
            return email;
        }

        /// <summary>
        /// Mail item whose store entry id serves both as EntryId and as the locator used to reopen
        /// it.
        /// </summary>
        public DpsEmail NewEmailFromStore(string fileTitle, string embedPath, int embedOffset, string entryId, long fileSize = 0)
        {
            var newMail = NewMailItem(fileTitle, embedPath, embedOffset);
            newMail.UriLocator = entryId;
            newMail.EntryId = entryId;
            newMail.Size = fileSize;
            return newMail;
        }

        /// <summary>
        /// Unlike NewMailItem, no title or embedded path is set, FileCat is always Unknown, and
        /// dates are left at their defaults rather than copied from the parent.
        /// </summary>
        public DpsEmail NewOutlookEntryFromDataString(string entryId, string identifierData, int embedOffset)
        {
            var newMail = new DpsEmail(this)
            {
                SuperType = DpsItemSuperTypes.Email,
                EmbedOffset = embedOffset,
                FileCat = FileCategory.Unknown,
                MailStoreCat = this.FileCat,
                EntryId = entryId,
                UriLocator = entryId,
                Mapped = true,
                AdditionalData = identifierData
            };
            return newMail;
        }

        /// <summary>
        /// Mail children of Zimbra or Kmail stores are tagged Mbox, those of Plist sources Mobile,
        /// and all others Unknown; each keeps the store's category in MailStoreCat and the parent's
        /// dates.
        /// </summary>
        protected DpsEmail NewMailItem(string fileTitle, string embedPath, int embedOffset)
        {
            FileCategory fileCat;
            if (this.FileCat == FileCategory.Zimbra || this.FileCat == FileCategory.Kmail)
                fileCat = FileCategory.Mbox;
            else if (this.FileCat == FileCategory.Plist)
                fileCat = FileCategory.Mobile;
            else
                fileCat = FileCategory.Unknown;

            return new DpsEmail(this)
            {
                FileTitle = fileTitle,
                SuperType = DpsItemSuperTypes.Email,
                EmbeddedPath = embedPath,
                EmbedOffset = embedOffset,
                FileCat = fileCat,
                MailStoreCat = this.FileCat,
                Mapped = true,
                Created = this.Created,
                LastMod = this.LastMod,
                DateSource = DocDateSource.Parent
            };
        }

        public DpsDocument NewArchiveEntry(string fileTitle, string embedPath, int embedOffset, long compressedSize, long size = 0, string comment = "", DateTime lastMod = default(DateTime), string entryPassword = null)
        {
            var archiveEntry = new DpsDocument(this)
            {
                FileTitle = fileTitle,
                EmbeddedPath = embedPath,
                EmbedOffset = embedOffset,
                Size = size,
                CompressedSize = compressedSize,
                ArchiveCommment = comment,
                UriLocator = String.IsNullOrEmpty(entryPassword) ? embedOffset.ToString() : String.Format("{0}\u000B{1}", entryPassword, embedOffset.ToString()),
            };
            // The one date an archive entry supplies fills both Created and LastMod once it has
            // been converted to valid UTC.
            if (lastMod.ToValidUniversalTime(out lastMod))
            {
                archiveEntry.Created = lastMod;
                archiveEntry.LastMod = lastMod;
                archiveEntry.DateSource = DocDateSource.ArchiveEntry;
            }
            else
            {
                //Set the archive entry dates to match this archive
                archiveEntry.Created = this.Created;
                archiveEntry.LastMod = this.LastMod;
                archiveEntry.DateSource = DocDateSource.Parent;
            }

            return archiveEntry;
        }

        /// <summary>
        /// Communication child that always gets FileCategory.Communication and the parent's dates,
        /// with a caller-given locator.
        /// </summary>
        public DpsCommunication NewCommunicationItem(string fileTitle, string embedPath, int embedOffset, string uriLocator, long size)
        {
            return new DpsCommunication(this)
            {
                SuperType = DpsItemSuperTypes.Communication,
                FileTitle = fileTitle,
                EmbeddedPath = embedPath,
                EmbedOffset = embedOffset,
                FileCat = FileCategory.Communication,
                Mapped = true,
                Created = this.Created,
                LastMod = this.LastMod,
                DateSource = DocDateSource.Parent,
                UriLocator = uriLocator,
                Size = size
            };
        }

        /// <summary>
        /// Works like NewArchiveEntry, but the locator is built from uriLocator instead of the
        /// offset, and no archive comment is set.
        /// </summary>
        public DpsDocument NewCommunicationAttachment(string fileTitle, string embedPath, int embedOffset, string uriLocator, long compressedSize, long size = 0, DateTime lastMod = default(DateTime), string entryPassword = null)
        {
            var archiveEntry = new DpsDocument(this)
            {
                FileTitle = fileTitle,
                EmbeddedPath = embedPath,
                EmbedOffset = embedOffset,
                Size = size,
                CompressedSize = compressedSize,
                UriLocator = String.IsNullOrEmpty(entryPassword) ? uriLocator : String.Format("{0}\u000B{1}", entryPassword, uriLocator),
            };
            if (lastMod.ToValidUniversalTime(out lastMod))
            {
                archiveEntry.Created = lastMod;
                archiveEntry.LastMod = lastMod;
                archiveEntry.DateSource = DocDateSource.ArchiveEntry;
            }
            else
            {
                //Set the archive entry dates to match this archive
                archiveEntry.Created = this.Created;
                archiveEntry.LastMod = this.LastMod;
                archiveEntry.DateSource = DocDateSource.Parent;
            }

            return archiveEntry;
        }

        /// <summary>
        /// Rebuilds the locator in the offset format used by NewArchiveEntry, which replaces any
        /// other locator form; an empty password leaves just the offset.
        /// </summary>
        public void UpdatePassword(string password)
        {
            this.Password = password;
            this.UriLocator = String.IsNullOrEmpty(password) ? EmbedOffset.ToString() : String.Format("{0}\u000B{1}", password, this.EmbedOffset.ToString());
        }

        /// <summary>
        /// Child for a file inside a disk image; the path is split into FileTitle and EmbeddedPath,
        /// and the file-system times are kept as they are in the Fs fields.
        /// </summary>
        public DpsDocument NewForensicImageItemEntry(string filePath, long size, long compressedSize,
            DateTime fsCreatedDate, DateTime fsLastModDate, DateTime fsLastAccessedDate, string imageVolume, int embedOffset)
        {
            // A non-empty volume becomes a prefix followed by CompositeVolumeDelimiter; without
            // one the locator is just the file path.
            var locator = !string.IsNullOrEmpty(imageVolume) ? imageVolume + CompositeVolumeDelimiter : "";
            locator += filePath;
            var imageDoc = new DpsDocument(this)
            {
                FileTitle = filePath.GetFileNameSafe(),
                EmbeddedPath = filePath.GetDirectoryNameSafe(),
                Size = size,
                CompressedSize = compressedSize,
                FsCreated = fsCreatedDate,
                FsLastMod = fsLastModDate,
                FsLastAccessed = fsLastAccessedDate,
                UriLocator = locator,
                EmbedOffset = embedOffset,
            };

            // Times with no time-zone kind are treated as UTC here; when neither time is valid the
            // parent's dates are used.
            if (!imageDoc.UpdateDates(fsCreatedDate, fsLastModDate, DocDateSource.Forensic_Image, true, default(DateTime)))
            {
                imageDoc.Created = this.Created;
                imageDoc.LastMod = this.LastMod;
                imageDoc.DateSource = DocDateSource.Parent;
            }
            return imageDoc;
        }

        /// <summary>
        /// Both dates are validated and converted to UTC first, then applied through UpdateCreated
        /// and UpdateLastMod, which each need both validity flags. With both valid, both are set;
        /// with only Created valid, LastMod becomes DateTime.MinValue; with only LastMod valid,
        /// both take that date; with neither valid, nothing changes and false is returned.
        /// </summary>
        public bool UpdateDates(DateTime created, DateTime lastMod, DocDateSource dateSource, bool unspecifiedIsUtc = false, DateTime invalidDate = default(DateTime))
        {
            bool hasValidCreated = created.ToValidUniversalTime(out created, unspecifiedIsUtc, invalidDate);
            bool hasValidLastMod = lastMod.ToValidUniversalTime(out lastMod, unspecifiedIsUtc, invalidDate);
            this.UpdateCreated(created, dateSource, hasValidCreated, hasValidLastMod);
            this.UpdateLastMod(lastMod, dateSource, hasValidCreated, hasValidLastMod);
            return hasValidCreated || hasValidLastMod;
        }

        /// <summary>
        /// Parses both created date and last modification date properties for assigning to dates in a document.  If either (or both)
        /// are parse-able dates, they will be set and the function returns true.
        /// </summary>
        /// <param name="createdProp">String representation of created date property</param>
        /// <param name="lastModProp">String representation of last modification date property</param>
        /// <param name="dateSource">Enum DocDateSource value to set in date source property</param>
        /// <param name="unspecifiedIsUtc">True if created and last mod date values without defined time zones should be interpreted as UTC values - defaults to false</param>
        /// <param name="invalidDate">DateTime default value that should be used in the case that a date is determined to be invalid - defaults to DateTime.MinValue.Value</param>
        /// <returns>True if either created or last modification date were able to be parsed</returns>
        public bool UpdateDates(string createdProp, string lastModProp, DocDateSource dateSource, bool unspecifiedIsUtc = false, DateTime invalidDate = default(DateTime))
        {
            // String form of the same steps; each date is parsed and validated before being
            // applied.
            bool hasValidCreated = createdProp.ParseAndValidateDateTime(out DateTime created, unspecifiedIsUtc, invalidDate);
            bool hasValidLastMod = lastModProp.ParseAndValidateDateTime(out DateTime lastMod, unspecifiedIsUtc, invalidDate); ;

            this.UpdateCreated(created, dateSource, hasValidCreated, hasValidLastMod);
            this.UpdateLastMod(lastMod, dateSource, hasValidCreated, hasValidLastMod);

            return hasValidCreated || hasValidLastMod;
        }

        /// <summary>
        /// Also resets LastMod to DateTime.MinValue when the other date is invalid, so a stale
        /// LastMod never sits beside a new Created.
        /// </summary>
        public bool UpdateCreated(DateTime created, DocDateSource dateSource, bool isCreatedValid, bool isLastModValid)
        {
            if (!isCreatedValid) return false;
            this.Created = created;
            if (!isLastModValid) this.LastMod = DateTime.MinValue;
            this.DateSource = dateSource;
            return true;
        }

        /// <summary>
        /// When Created is invalid, it takes the last-modified date as well, so a document with one
        /// valid date has both set to it.
        /// </summary>
        public bool UpdateLastMod(DateTime lastMod, DocDateSource dateSource, bool isCreatedValid, bool isLastModValid)
        {
            if (!isLastModValid) return false;
            this.LastMod = lastMod;
            if (!isCreatedValid) this.Created = lastMod;
            this.DateSource = dateSource;
            return true;
        }

        #region  Compound Document 

        /// <summary>
        /// IsCompoundChild is forced true here, after the constructor copied the parent's flag, and
        /// dates always come from the parent.
        /// </summary>
        public DpsDocument NewCompoundDocumentEntry(string filePath, int embedOffset, string uriLocator, long size = 0)
        {
            return new DpsDocument(this)
            {
                FileTitle = filePath.GetFileNameSafe(),
                EmbeddedPath = filePath.GetDirectoryNameSafe(),
                EmbedOffset = embedOffset,
                Size = size,
                UriLocator = uriLocator,
                IsCompoundChild = true,
                Created = this.Created,
                LastMod = this.LastMod,
                DateSource = DocDateSource.Parent
            };
        }
        
        #endregion
    }
}
