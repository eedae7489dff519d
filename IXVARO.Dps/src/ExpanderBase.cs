/*
 * Supplies the shared machinery for expanders: configuration defaults and per-document steps that
 * identify the file type, map its category, decrypt, hash, extract metadata and content, and merge
 * hidden Office text. Concrete expanders implement ExpandAll and ExtractFile and call these steps.
 * DocumentExpanded records each reported item in ExpandedItems and raises the before, pulse and
 * after notifications. CreateSubExpander and InitializeExpander give child expanders the parent's
 * result list, providers, handlers, limits and options, so a whole expansion tree shares one list
 * and one set of providers. Several steps identify or map a document themselves when its Identify
 * flag or Mapped is not yet set. Work on large files goes through RunAction, which can cancel it
 * or time it out.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using VELMELIA.GenUtils.Windows;
using VELMELIA.Logging;
using IXVARO.Dps.Archive;
using IXVARO.Dps.Content;
using IXVARO.Dps.Decryption;
using IXVARO.Dps.Hashing;
using IXVARO.Dps.Meta;
using IXVARO.EdaCommon;
using IXVARO.FileIdentification;


namespace IXVARO.Dps
{
	public abstract class ExpanderBase
	{
		#region Constants

		protected const int MegaByteMultiplier = 1048576;

		#endregion
		#region Private Fields

		private ArchiveExpanderOptions _archiveExpanderOptions;
		private ExtractDuringAnalysisOptions extractDuringAnalysisOptions;
		private IFileIdentificationProvider _fiProvider;

		/// <summary>
		/// Accumulates every document passed to DocumentExpanded. InitializeExpander hands the same
		/// list instance to sub-expanders, so nested expansion adds to the root's list.
		/// </summary>
		private List<DpsDocument> _expandedItems = new List<DpsDocument>();
		private NsfExpanderOptions _nsfExpanderOptions;
		private PstExpanderOptions _pstExpanderOptions;
		private UfdrExpanderOptions ufdrExpanderOptions;

		private string _tempDirectory;
		private string _tempDirectoryRoot;
		/// <summary>
		/// Backing value for AnalysisPerformsAllHashing. The setter also pushes the value into the
		/// current MailHashProvider.
		/// </summary>
		private bool _analysisPerformsAllHashing;
		#endregion

		#region Public Properties
		public abstract Expanders ExpanderType { get; }
		#endregion

		#region Public Methods

		public abstract void ExpandAll(DpsDocument parentDoc, byte[] parentBuffer);
		public abstract void ExtractFile(string parentFileName, byte[] parentBuffer, UriNavigator navigator);

		#endregion



		#region C'tors and D'tors

		/// <summary>
		/// Runs the parameterless constructor first so every default is in place. When a parent is
		/// given, InitializeExpander then overwrites those defaults with the parent's shared state.
		/// </summary>
		protected ExpanderBase(ExpanderBase parent)
			: this()
		{
			if (parent != null)
				InitializeExpander(parent, this);
		}

		/// <summary>
		///   Whether the expander checks for images to set the flag hasImages.
		/// </summary>
		public bool CheckForImages { get; set; } = true;

		#endregion

		#region Protected C'tors

		/// <summary>
		/// HashProvider must be created before MailHashProvider because the mail provider copies
		/// HashProvider.Algos, here Md5 | Sha1. The buffer limits are byte counts. With MaxBuffer
		/// at 26214400, Decrypt switches to file-based decryption above 13107200 bytes (MaxBuffer /
		/// 2). BackgroundActionTimeout is compared against elapsed seconds in RunAction.
		/// </summary>
		protected ExpanderBase()
		{
			SupportsBufferedInput = true;

			TempDirectoryRoot = Paths.EdaTempDir;
			TempDirectory = TempDirectoryRoot;

			ListingSubProcesses = SubProcessFlags.None;
			RequiredMailHashFields = MailHashFlags.All;
			IncludeMetadataInContent = false;

			MaxBuffer = 26214400;
			MaxContentBuffer = 20971520;
			MaxCompressedBuffer = 15728640;

			// Actions on inputs of at least this size (524288000) run in the background through
			// RunAction. Smaller inputs run inline.
			MaxForegroundActionSize = 524288000;
			BackgroundActionTimeout = 7200;

			ListingSubProcesses = SubProcessFlags.None;
			ActiveFilters = FilterFlags.None;
			HashArchiveItems = true;
			HashEmailAttachments = true;
			ExpandEmailAttachments = true;
			ExpandCompoundDocuments = true;

			DecryptionProvider = new DecryptionProvider();
			MetadataProvider = new MetadataProvider();
			ContentProvider = new DtSearchFileConverter();
			HashProvider = new DefaultHashProvider
			{
				Algos = HashAlgorithms.Md5 | HashAlgorithms.Sha1
			};
			MailHashProvider = new DefaultMailHashProvider
			{
				Flags = MailHashFlags.All,
				Algos = HashProvider.Algos
			};
			CommunicationHashProvider = new CommunicationHashProvider();
		}

		#endregion

		public event ExpanderOutputDelegate AfterDocumentExpanded;

		public event ExpanderOutputDelegate BeforeDocumentExpanded;

		public event CheckForCancelDelegate CheckForCancel;

		public event PulseDelegate Pulse;

		#region Properties

		public FilterFlags ActiveFilters { get; set; }


		public bool AnalysisPerformsAllHashing
		{
			get { return _analysisPerformsAllHashing; }
			// Writes through to the MailHashProvider current at assignment time. Replacing
			// MailHashProvider afterwards does not carry this flag over to the new provider.
			set
			{
				_analysisPerformsAllHashing = value;
				MailHashProvider.AnalysisPerformsEmailHashing = value;
			}
		}

		public ArchiveExpanderOptions ArchiveExpanderOptions
		{
			// Created lazily, so the getter never returns null. A null assigned through the setter
			// is replaced by fresh defaults on the next read.
			get { return _archiveExpanderOptions ?? (_archiveExpanderOptions = new ArchiveExpanderOptions()); }
			set { _archiveExpanderOptions = value; }
		}

		public UfdrExpanderOptions UfdrExpanderOptions
		{
			get { return ufdrExpanderOptions ?? (ufdrExpanderOptions = new UfdrExpanderOptions()); }
			set { ufdrExpanderOptions = value; }
		}

		public ExtractDuringAnalysisOptions ExtractDuringAnalysisOptions
		{
			get { return extractDuringAnalysisOptions ?? (extractDuringAnalysisOptions = new ExtractDuringAnalysisOptions()); }
			set { extractDuringAnalysisOptions = value; }
		}

		/// <summary>
		/// Returns false when nothing is subscribed. With several subscribers, only the last
		/// handler's return value counts.
		/// </summary>
		public bool Cancelled => CheckForCancel?.Invoke() ?? false;

		public IContentProvider ContentProvider { get; set; }

		public int CurrentOffset { get; set; }

		public DecryptionProvider DecryptionProvider { get; set; }

		/// <summary>
		/// Stored only in MailHashProvider, so expanders that share that provider also share this
		/// value.
		/// </summary>
		public int EmailHashingVersion
		{
			get { return MailHashProvider.HashVersion; }
			set { MailHashProvider.HashVersion = value; }
		}

		public bool ExpandCompoundDocuments { get; set; }

		public List<DpsDocument> ExpandedItems
		{
			get { return _expandedItems; }
			set { _expandedItems = value; }
		}

		public bool ExpandEmailAttachments { get; set; }

		public bool ExtractExtendedMetadata { get; set; }

		public bool ExtractCustomMetadataForPdf { get; set; }

		public bool ExtractCustomMetadataOffice { get; set; }

		public bool ExtractExifMetadata { get; set; }

		/// <summary>
		/// Builds a new snapshot of the current metadata switches on each call. ExtractMetadata
		/// passes it to MetadataProvider.
		/// </summary>
		public MetadataFlags MetadataExtractionFlags()
		{
			return new MetadataFlags
			{
				CheckForImages = CheckForImages,
				CustomMetadataforPdf = ExtractCustomMetadataForPdf,
				CustomMetadataforOfficeFiles = ExtractCustomMetadataOffice,
				ExifMetadata = ExtractExifMetadata,
				ExtendedMetadata = ExtractExtendedMetadata
			};
		}

		public IFileIdentificationProvider FileIdentityProvider
		{
			get
			{
				// Created once through the factory on first use. InitializeExpander then passes
				// the same instance to sub-expanders.
				return _fiProvider ?? (_fiProvider = FileIdentificationFactory.CreateFileIdentificationProvider());
			}
			set
			{
				_fiProvider = value;
			}
		}

		public bool HashArchiveItems { get; set; }

		public bool HashEmailAttachments { get; set; }

		public IHashProvider HashProvider { get; set; }

		public bool IncludeMetadataInContent { get; set; }

		public bool IsMailStoreCachingEnabled { get; set; }

		public bool IsArchiveCachingEnabled { get; set; }

		public bool IsProcessThirtyTwoBit { get; set; }

		public bool LimitExpanderToOneLevel { get; set; }

		public SubProcessFlags ListingSubProcesses { get; set; }

		public IMailHashProvider MailHashProvider { get; set; }

		public ICommunicationHashProvider CommunicationHashProvider { get; set; }

		public int MaxBuffer { get; set; }

		public int MaxCompressedBuffer { get; set; }

		public int MaxContentBuffer { get; set; }

		public long MaxForegroundActionSize { get; set; }

		public int BackgroundActionTimeout { get; set; }

		public int MaxContainerIngestionAgents { get; set; }

		public int ExpanderProgressSize { get; set; }

		public MetadataProvider MetadataProvider { get; set; }

		public NsfExpanderOptions NsfExpanderOptions
		{
			get { return _nsfExpanderOptions ?? (_nsfExpanderOptions = new NsfExpanderOptions()); }
			set { _nsfExpanderOptions = value; }
		}

		public bool ParseHeadersForSmtpAddresses { get; set; }

		public PstExpanderOptions PstExpanderOptions
		{
			get { return _pstExpanderOptions ?? (_pstExpanderOptions = new PstExpanderOptions()); }
			set { _pstExpanderOptions = value; }
		}

		public MailHashFlags RequiredMailHashFields { get; set; }

		public string RootUuid { get; set; }

		public int StartAtOffset { get; set; }

		public bool SupportsBufferedInput { get; protected set; }

		public bool SupportsDecryption { get; protected set; }

		public bool SupportsStartAtOffset { get; protected set; }

		public bool IdentifyHiddenText { get; set; }

		/// <summary>
		/// Word, Excel and PowerPoint documents qualify only when IdentifyHiddenText is on. Every
		/// other file type returns false.
		/// </summary>
		private bool IsEligibleForHiddenContentExtraction(DpsDocument doc)
		{
			if (doc.FileType.IsExcel())
			{
				if (IdentifyHiddenText)
				{
					return true;
				}
			}
			if (doc.FileType.IsWord())
			{
				if (IdentifyHiddenText)
				{
					return true;
				}
			}
			if (doc.FileType.IsPowerPoint())
			{
				if (IdentifyHiddenText)
				{
					return true;
				}
			}
			return false;
		}
		public string TempDirectoryRoot
		{
			get { return _tempDirectoryRoot; }
			// When a root is already set, each occurrence of the old root inside the temp
			// directory is replaced with the new one. For example, root C:\T with directory
			// C:\T\job becomes D:\X\job after setting D:\X. The first assignment, made in the
			// constructor, changes only the root.
			set
			{
				if (!string.IsNullOrEmpty(_tempDirectoryRoot))
				{
					_tempDirectory = _tempDirectory.Replace(_tempDirectoryRoot, value);
				}
				_tempDirectoryRoot = value;
			}
		}

		internal protected string TempDirectory
		{
			get
			{
				// Falls back to the root whenever no subdirectory has been assigned.
				if (string.IsNullOrEmpty(_tempDirectory))
					_tempDirectory = TempDirectoryRoot;

				return _tempDirectory;
			}
			set { _tempDirectory = value; }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Combines a new GUID with the extension that GetFileExtensionSafe takes from fileName. If
		/// there is no name, or the extension lookup throws, the bare GUID is returned.
		/// </summary>
		public static string GenerateUniqueFileName(string fileName = "")
		{
			var name = Guid.NewGuid().ToString();

			try
			{
				if (!string.IsNullOrEmpty(fileName))
				{
					var extension = fileName.GetFileExtensionSafe();
					return name + extension;
				}

				return name;
			}
			catch
			{
				return name;
			}
		}

		public static void PutBuffer(string fileName, byte[] buffer)
		{
			File.WriteAllBytes(fileName, buffer);
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Refreshes only the description and MIME type from the document's existing FileType.
		/// Category and Mapped are left as they are.
		/// </summary>
		public void ApplyFileDescriptions(DpsDocument doc)
		{
			var ident = FileIdentityProvider.IdentifyFileType(doc.FileType);
			doc.FileTypeDesc = ident.FileTypeDescription;
			doc.MimeType = ident.MimeType;
		}

		/// <summary>
		/// Continues only when mail-store caching is on and the document is a mail store, or
		/// archive caching is on and it is an archive. The copy goes to doc.TempFile when set,
		/// otherwise to a new unique file in TempDirectory that keeps the title's extension.
		/// </summary>
		public void StageContainerForCaching(DpsDocument doc, byte[] docBuffer)
		{
			if (!IsMailStoreCachingEnabled || !doc.FileCat.IsMailStore())
				if (!IsArchiveCachingEnabled || !doc.FileCat.IsArchive())
					return;

			var dest = string.IsNullOrWhiteSpace(doc.TempFile) ? Path.Combine(TempDirectory, GenerateUniqueFileName(doc.FileTitle)) : doc.TempFile;

			Log.Debug("... StageContainerForCaching - File: {0}\tSource: {1}\tStagingLoc: {2}", doc.CompositeName, docBuffer == null ? doc.WorkingFile : "(buffer)", (docBuffer == null && dest == doc.WorkingFile) ? "[same]" : dest);

			var tempDir = Path.GetDirectoryName(dest);
			if (!Directory.Exists(tempDir))
			{
				Log.Info($"... Creating missing temp directory [{tempDir}] for doc [{doc.FullPath}]");
				Directory.CreateDirectory(tempDir);
			}

			// A buffer is written to disk as is. Without one, the working file is copied over any
			// existing file, unless the working file is already the destination.
			if (docBuffer != null)
				File.WriteAllBytes(dest, docBuffer);
			else if (dest != doc.WorkingFile)
				File.Copy(doc.WorkingFile, dest, true);

			doc.CachedContainerPath = dest;
		}

		/// <summary>
		/// TempDirectory is only deleted when it differs from the root (compared
		/// case-insensitively) or when allowRootCleanup is true. A failed delete is logged as a
		/// warning and not rethrown.
		/// </summary>
		public void CleanTemp(bool allowRootCleanup)
		{
			if (string.IsNullOrWhiteSpace(TempDirectory)) return;
			if (!Directory.Exists(TempDirectory)) return;
			if (!allowRootCleanup && string.Compare(TempDirectory, TempDirectoryRoot, true) == 0) return;

			try
			{
				Directory.Delete(TempDirectory, true);
			}
			catch (Exception ex)
			{
				Log.Warning($"Unable to clean temp folder [{TempDirectory}] - {ex.ToLogMessage()}");
			}
		}

		/// <summary>
		/// Returns true only after a decryptor succeeds with one of the provider's passwords. It
		/// returns false when no decryptor matches the document or no passwords are configured. An
		/// explicit doc.Decryptor takes precedence over choosing by category, type and Office
		/// category.
		/// </summary>
		public virtual bool Decrypt(DpsDocument doc, ref byte[] docBuffer, bool reIdentifyIfDecrypted = true)
		{
			if (!doc.AppliedProcesses.HasFlag(SubProcessFlags.Identify))
				IdentifyFiletype(doc, docBuffer);

			if (!doc.Mapped)
				MapCategory(doc, docBuffer);

			IDecryptionFormat decryptor;
			if (doc.Decryptor == Decryptors.None)
				decryptor = DecryptionProvider.GetDecryptionFormat(doc.FileCat, doc.FileType, doc.OfficeCategory);
			else decryptor = DecryptionProvider.GetDecryptionFormat(doc.Decryptor);

			if (decryptor == null) return false;

			// PDFs get an empty password placed first, so a PDF that opens without a password is
			// tried before any configured one. This changes DecryptionProvider.Passwords itself,
			// and that provider is shared with sub-expanders.
			if (decryptor is PdfDecryptor)
			{
				if (DecryptionProvider.Passwords == null)
				{
					DecryptionProvider.Passwords = new List<string> { string.Empty };
				}
				else
				{
					var passwords = DecryptionProvider.Passwords.ToList();
					if (!passwords.Any() || passwords[0] != string.Empty)
					{
						passwords.Insert(0, string.Empty);
						DecryptionProvider.Passwords = passwords;
					}
				}
			}

			if (DecryptionProvider.Passwords == null || !DecryptionProvider.Passwords.Any()) return false;

			bool decrypted;
			string password;

			// Documents with no buffer, or larger than MaxBuffer / 2, are decrypted to a temp
			// file. In that case docBuffer is set to null, so the caller must read doc.TempFile.
			// Smaller buffered documents are decrypted in memory, and the caller's buffer is
			// replaced with the result.
			if (docBuffer == null || doc.Size > MaxBuffer / 2)
			{
				var tempFile = Path.Combine(TempDirectory, GenerateUniqueFileName(doc.FileTitle));
				decrypted = DecryptionProvider.TryDecryptToFile(decryptor, doc.WorkingFile, docBuffer, tempFile, out password);
				if (decrypted)
				{
					doc.IsEncrypted = false;
					doc.Password = password;
					doc.IsDecrypted = true;
					// Runs against the working file and the original buffer before docBuffer is
					// cleared on the next lines.
					if (decryptor is PowerPointOpenXmlDecryptor)
					{
					    using(var fileStream = doc.WorkingFile.OpenRead(docBuffer))
						    ((PowerPointOpenXmlDecryptor) decryptor).HackFixLastModDate(doc, fileStream);
					}
					doc.TempFile = tempFile;
					docBuffer = null;
				}
			}
			else
			{
				byte[] decryptedBuffer;
				decrypted = DecryptionProvider.TryDecryptToBuffer(decryptor, doc.WorkingFile, docBuffer, out decryptedBuffer, out password);
				if (decrypted)
				{
					doc.IsEncrypted = false;
					doc.Password = password;
					doc.IsDecrypted = true;
				    // Must run before docBuffer is replaced, so the fix-up sees the original
				    // bytes.
				    if (decryptor is PowerPointOpenXmlDecryptor)
				    {
				        using (var fileStream = doc.WorkingFile.OpenRead(docBuffer))
				            ((PowerPointOpenXmlDecryptor) decryptor).HackFixLastModDate(doc, fileStream);
				    }
					docBuffer = decryptedBuffer;
				}
			}

			// Identification is repeated on the decrypted data so FileType and FileCat reflect the
			// decrypted content.
			if (decrypted && reIdentifyIfDecrypted)
				IdentifyFiletype(doc, docBuffer);

			return decrypted;
		}

		/// <summary>
		/// Raises BeforeDocumentExpanded, adds the document to the shared list, pulses with it and
		/// raises AfterDocumentExpanded, in that order.
		/// </summary>
		public virtual void DocumentExpanded(DpsDocument targetDocument)
		{
			Log.Debug("... DocumentExpanded - File: {0}", targetDocument.CompositeName);

			BeforeDocumentExpanded?.Invoke();
			ExpandedItems.Add(targetDocument);
			OnPulse(targetDocument);
			AfterDocumentExpanded?.Invoke();
		}

		public virtual DpsDocument ExpandSingle(DpsDocument parentDoc, byte[] parentBuffer, UriPoint targetUri)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// A document with neither a non-empty buffer nor an existing working file is marked
		/// HasValidContent = false and skipped. Content from email skips metadata and sets the
		/// provider limit to 0. That disables the size retry and treats every input as within
		/// limits. Otherwise inputs larger than MaxContentBuffer are extracted straight into the
		/// storage file.
		/// </summary>
		public virtual void ExtractContent(DpsDocument doc, byte[] docBuffer = null, bool fromEmail = false)
		{
			// The storage path is reserved up front but only used when the provider writes to
			// storage or hidden text is merged into a file.
			var contentStorage = Path.Combine(TempDirectory, GenerateUniqueFileName(".txt"));

			var bufferSent = docBuffer != null && docBuffer.Length != 0;

			bool withinBufferLimits;

			try
			{
				if (!bufferSent && !File.Exists(doc.WorkingFile))
				{
					doc.HasValidContent = false;
					return;
				}
			}
			catch (Exception ex)
			{
				Log.Error("Unable to extract content: " + ex.ToLogMessage());
				return;
			}

			if (fromEmail)
			{
				ContentProvider.IncludeMetadata = false;
				ContentProvider.MaxContentBuffer = 0;
				withinBufferLimits = true;
			}
			else
			{
				ContentProvider.IncludeMetadata = IncludeMetadataInContent;
				ContentProvider.MaxContentBuffer = MaxContentBuffer;
				withinBufferLimits = bufferSent ? docBuffer.Length <= MaxContentBuffer : doc.Size <= MaxContentBuffer;
			}

			try
			{
				doc.AppliedProcesses |= SubProcessFlags.Content;

				if (bufferSent)
				{
					if (withinBufferLimits)
					{
						ContentProvider.FromBuffer(doc, docBuffer);

						// Content that reaches MaxContentBuffer - 1 characters (20971519 with the
						// default limit) is taken as having hit the in-memory cap. The fields are
						// reset, the Content flag is set again, and extraction is repeated into
						// contentStorage.
						if (ContentProvider.MaxContentBuffer > 0 && doc.ContentSize >= (ContentProvider.MaxContentBuffer - 1))
						{
							doc.ResetContentFields();
							doc.AppliedProcesses |= SubProcessFlags.Content;
							ContentProvider.FromBuffer(doc, docBuffer, contentStorage);
						}
					}
					else
						ContentProvider.FromBuffer(doc, docBuffer, contentStorage);

					AddHiddenTextFromBuffer(doc, docBuffer, contentStorage);
				}
				else
				{
					var contentExtractedDirectlyFromFile = false;

					if (withinBufferLimits)
					{
						ContentProvider.FromFile(doc, doc.WorkingFile);

						contentExtractedDirectlyFromFile = true;

						if (ContentProvider.MaxContentBuffer > 0 && doc.ContentSize >= (ContentProvider.MaxContentBuffer - 1))
						{
							doc.ResetContentFields();
							doc.AppliedProcesses |= SubProcessFlags.Content;

							// On this branch a buffer can still be present if it was empty. The
							// retry then reads from the buffer, and hidden text is taken from the
							// buffer instead of the file.
							if (docBuffer != null)
							{
								ContentProvider.FromBuffer(doc, docBuffer, contentStorage);
								contentExtractedDirectlyFromFile = false;
							}
							else
							{
								ContentProvider.FromFile(doc, doc.WorkingFile, contentStorage);
								contentExtractedDirectlyFromFile = true;
							}
						}
					}
					else
					{
						// Oversized files go through RunAction, so extraction can be cancelled
						// with the session or stopped by the background timeout.
						RunAction(() => ContentProvider.FromFile(doc, doc.WorkingFile, contentStorage), doc.Size);
						contentExtractedDirectlyFromFile = true;
					}

					// Hidden text is read from the same source, file or buffer, that the main
					// content came from.
					if (contentExtractedDirectlyFromFile)
						AddHiddenTextFromFile(doc, contentStorage);
					else
						AddHiddenTextFromBuffer(doc, docBuffer, contentStorage);
				}
			}
			catch (EncryptedFileException)
			{
				doc.IsEncrypted = true;
			}
			catch (ContentExtractonException ex)
			{
				doc.Exceptions.Add(ex);
				Log.Error("Content extraction failed: " + ex.ToLogMessage());
			}
			catch (Exception ex)
			{
				doc.Exceptions.Add(new ContentExtractonException("Content extraction failed.", ex));
				Log.Error("Content extraction failed: " + ex.ToLogMessage());
			}
		}
		/// <summary>
		/// Every exception is swallowed, so hidden-text problems never fail content extraction.
		/// When content already lives in storage, the extractor receives the storage path.
		/// Otherwise the hidden text is returned as a string and merged by ReorganizeContentItem.
		/// </summary>
		private void AddHiddenTextFromFile(DpsDocument doc, string contentStorage)
		{
			try
			{
				if (!IsEligibleForHiddenContentExtraction(doc))
				{
					return;
				}
				var extractor = GetHiddenTextExtractor(doc);
				if (extractor == null)
				{
					return;
				}
				var hiddenText = string.Empty;
				if (doc.IsContentInStorage)
				{
					doc.HasHiddenText = extractor.ExtractHiddenText(doc.WorkingFile, contentStorage);
				}
				else if (!doc.IsContentInStorage)
				{
					doc.HasHiddenText = extractor.ExtractHiddenTextFromFileToString(doc.WorkingFile, ref hiddenText);
					if ((bool)doc.HasHiddenText)
					{
						ReorganizeContentItem(doc, hiddenText, contentStorage);
					}
				}
			}
			catch (Exception)
			{
			}
		}
		/// <summary>
		/// Buffer counterpart of AddHiddenTextFromFile, with the same eligibility checks and the
		/// same silent handling of exceptions.
		/// </summary>
		private void AddHiddenTextFromBuffer(DpsDocument doc, byte[] docBuffer, string contentStorage)
		{
			try
			{
				if (!IsEligibleForHiddenContentExtraction(doc))
				{
					return;
				}
				var hiddenText = string.Empty;
				var extractor = GetHiddenTextExtractor(doc);
				if (extractor == null)
				{
					return;
				}
				if (doc.IsContentInStorage)
				{
					doc.HasHiddenText = extractor.ExtractHiddenTextFromBufferToFile(docBuffer, contentStorage);
				}
				else if (!doc.IsContentInStorage)
				{
					doc.HasHiddenText = extractor.ExtractHiddenTextFromBufferToString(docBuffer, ref hiddenText);
					if ((bool)doc.HasHiddenText)
					{
						ReorganizeContentItem(doc, hiddenText, contentStorage);
					}
				}
			}
			catch (Exception)
			{
			}
		}
		/// <summary>
		/// Sizes are counted in characters. With the default limit of 20971520, content of 20971000
		/// plus 600 hidden characters gives 20971600, which is over the limit, so a file is
		/// written. An empty contentStorage always takes the in-memory branch.
		/// </summary>
		private void ReorganizeContentItem(DpsDocument doc, string hiddenText, string contentStorage)
		{
			// If adding the hidden text would push the content past MaxContentBuffer, the hidden
			// text is put ahead of the in-memory content in a new UTF-8 file that becomes
			// contentStorage. Otherwise it is prepended to the in-memory content. Hidden text
			// always ends up first.
			if ((hiddenText.Length + doc.ContentSize > this.MaxContentBuffer) && (contentStorage.Length > 0))
			{
				// The merged file is built in the system temp folder with a UTF-8 byte order mark.
				// The old storage file is deleted first because File.Move fails when the
				// destination exists.
				string tempFile = Path.GetTempFileName();
				using (var sw = new StreamWriter(tempFile, true, new UTF8Encoding(true)))
				{
					sw.WriteLine(hiddenText);
					sw.WriteLine(doc.Content);
					sw.Close();
				}
				File.Delete(contentStorage);
				File.Move(tempFile, contentStorage);
				doc.ContentSize += hiddenText.Length;
				doc.ContentStorage = contentStorage;
				doc.IsContentInStorage = true;
			}
			else
			{
				doc.Content = hiddenText + doc.Content;
				doc.ContentSize += hiddenText.Length;
				doc.IsContentInStorage = false;
			}
		}

		/// <summary>
		/// Builds a new factory on each call. A null document or a type that is not Excel,
		/// PowerPoint or Word yields null.
		/// </summary>
		private IxvaroHiddenTextExtractor.ITextExtractor GetHiddenTextExtractor(DpsDocument doc)
		{
			switch (doc?.FileType)
			{
				case int f when f.IsExcel():
					return new IxvaroHiddenTextExtractor.HiddenTextExtractorFactory().GetHiddenTextExtractor(IxvaroHiddenTextExtractor.HiddenTextExtractorType.Excel);
				case int f when f.IsPowerPoint():
					return new IxvaroHiddenTextExtractor.HiddenTextExtractorFactory().GetHiddenTextExtractor(IxvaroHiddenTextExtractor.HiddenTextExtractorType.PowerPoint);
				case int f when f.IsWord():
					return new IxvaroHiddenTextExtractor.HiddenTextExtractorFactory().GetHiddenTextExtractor(IxvaroHiddenTextExtractor.HiddenTextExtractorType.Word);
				default:
					return null;
			}
		}
		public virtual bool ExtractionRequired(DpsDocument targetDoc)
		{
			return ExtractionRequired(targetDoc.Size, targetDoc.CompressedSize);
		}

		/// <summary>
		/// Either limit is enough. A 30000000-byte file exceeds MaxBuffer (26214400), and a
		/// 16000000-byte compressed size exceeds MaxCompressedBuffer (15728640).
		/// </summary>
		public virtual bool ExtractionRequired(long fileSize, long compressedSize)
		{
			return (fileSize >= MaxBuffer || compressedSize >= MaxCompressedBuffer);
		}

		public virtual bool ExtractionRequired(long fileSize)
		{
			return fileSize >= MaxBuffer;
		} 

		public bool InventoryContainers { get; set; }

		public int MinContainerInventoryEntries { get; set; }

		public int MinMailstoreInventoryEntries { get; set; }

		/// <summary>
		/// Only MetadataExtractionException is recorded on the document. Any other exception
		/// reaches the caller.
		/// </summary>
		public virtual void ExtractMetadata(DpsDocument doc, byte[] docBuffer = null)
		{
			try
			{
				if (!doc.Mapped)
					MapCategory(doc, docBuffer);

				doc.AppliedProcesses |= SubProcessFlags.Meta;

				MetadataProvider.Extract(MetadataExtractionFlags(), doc, docBuffer);
			}
			catch (MetadataExtractionException ex) { doc.Exceptions.Add(ex); }
		}

		/// <summary>
		/// Creates a new GUID-named subdirectory under TempDirectory on each call.
		/// </summary>
		public string GenerateUniqueTemp()
		{
			var dirName = Path.Combine(TempDirectory, Guid.NewGuid().ToString());
			Directory.CreateDirectory(dirName);
			return dirName;
		}

		/// <summary>
		/// Returns an empty list when there is no provider or no password list.
		/// </summary>
		public IEnumerable<string> GetPasswordList()
		{
			return DecryptionProvider?.Passwords ?? new List<string>();
		}

		/// <summary>
		/// Hashes the buffer in memory when one is given. Otherwise the file is hashed through
		/// RunAction, so large files can be cancelled or time out. The digests are read from the
		/// provider after the call, so the two reads must follow the hash call.
		/// </summary>
		public virtual void HashDocument(DpsDocument doc, byte[] docBuffer = null)
		{
			try
			{
				//-- If the expander has an intelligent method of getting/disambiguating content it can skip re-opening the file to hash it
				doc.AppliedProcesses |= SubProcessFlags.Hash;
				if (docBuffer != null)
					HashProvider.HashBytes(docBuffer);
				else
					RunAction(() => HashProvider.HashFile(doc.WorkingFile), doc.Size);

				doc.Sha1 = HashProvider.Sha1Hash;
				doc.Md5 = HashProvider.Md5Hash;
			}
			catch (Exception ex)
			{
				doc.Exceptions.Add(new HashingException("Failed to hash file", ex));
				Log.Error($"Failed to hash document '{doc.CompositeName}': {ex.ToLogMessage()}");
			}
		}

		/// <summary>
		/// Hashes the message content through the mail provider and keeps only the MD5 digest, in
		/// ContentHash. Failures are recorded on the document and not logged.
		/// </summary>
		public void HashMailContent(DpsEmail doc)
		{
			try
			{
				doc.AppliedProcesses |= SubProcessFlags.Hash;

				MailHashProvider.HashEmailContent(doc);
				doc.ContentHash = MailHashProvider.Md5Hash;
			}
			catch (Exception ex)
			{
				doc.Exceptions.Add(new HashingException("Failed to hash email content", ex));
			}
		}

		/// <summary>
		/// Hashes the whole message through the mail provider and copies both digests. Failures are
		/// recorded on the document only.
		/// </summary>
		public virtual void HashMailItem(DpsEmail doc)
		{
			try
			{
				doc.AppliedProcesses |= SubProcessFlags.Hash;

				MailHashProvider.HashEmail(doc);
				doc.Sha1 = MailHashProvider.Sha1Hash;
				doc.Md5 = MailHashProvider.Md5Hash;
			}
			catch (Exception ex)
			{
				doc.Exceptions.Add(new HashingException("Failed to hash e-mail", ex));
			}
		}

		/// <summary>
		/// The communication provider is expected to store its result on the document itself, since
		/// nothing is copied back here. Failures are both recorded and logged.
		/// </summary>
		public virtual void HashCommunicationItem(DpsCommunication doc)
		{
			try
			{
				doc.AppliedProcesses |= SubProcessFlags.Hash;

				CommunicationHashProvider.HashDpsCommunication(doc);
			}
			catch (Exception ex)
			{
				doc.Exceptions.Add(new HashingException("Failed to hash communication item: ", ex));
				Log.Error($"Failed to hash communication item '{doc.FullPath}': {ex.ToLogMessage()}");
			}
		}

		/// <summary>
		/// The Identify flag is set before any work, so a failed identification is not retried by
		/// Decrypt, IsEncrypted or MapCategory. A replacement buffer from the ref call stays local
		/// to this method and is not returned to the caller. On success every type field is filled
		/// and Mapped is set, so no separate mapping is needed.
		/// </summary>
		public virtual void IdentifyFiletype(DpsDocument doc, byte[] docBuffer = null)
		{
			try
			{
				doc.AppliedProcesses |= SubProcessFlags.Identify;

				FileTypeIdentificationResult result = null;

				if (docBuffer != null)
				{
					result = FileIdentityProvider.IdentifyFileType(doc.FileTitle, ref docBuffer);

					//-- If identification by name and buffer is inconclusive, retry using the working file.
					if ((result.FileCategory == FileCategory.Unknown || result.FileCategory.IsForensicImage() || result.FileCategory.IsForensicImageSegmentFile()) && !string.IsNullOrWhiteSpace(doc.WorkingFile))
						result = FileIdentityProvider.IdentifyFileType(doc.WorkingFile, ref docBuffer);
				}
				else RunAction(() => result = FileIdentityProvider.IdentifyFileType(doc.WorkingFile), doc.Size);

				doc.FileType = result.FileType;
				doc.FileTypeDesc = result.FileTypeDescription;
				doc.FileCat = result.FileCategory;
				doc.OfficeCategory = result.OfficeCategory;
				doc.MimeType = result.MimeType;
				doc.Mapped = true;
			}
			catch (Exception ex)
			{
				doc.Exceptions.Add(new DpsFileIdentificationException("Error identifying file type", ex));
				Log.Error($"Error identifying file type: {ex.ToLogMessage()}");
			}
		}

		/// <summary>
		/// Raw25Image files never qualify. Other documents qualify only when their category has no
		/// associated expander or maps to the OpenXml, Biff, Rtf or Pdf expander.
		/// </summary>
		public virtual bool IsEligibleForContentExtraction(DpsDocument doc, byte[] docBuffer = null)
		{
			if (!doc.Mapped)
				MapCategory(doc, docBuffer);

			var expander = ExpanderMappings.AssociatedExpander(doc.FileCat);

			if (doc.FileCat == FileCategory.Raw25Image)
				return false;

			switch (expander)
			{
				case Expanders.None:
				case Expanders.OpenXmlExpander:
				case Expanders.BiffExpander:
				case Expanders.RtfExpander:
				case Expanders.PdfExpander:
					return true;
			}

			return false;
		}

		/// <summary>
		/// Uses the same decryptor selection as Decrypt. Documents without a decryptor are recorded
		/// as not encrypted, and a null result is reported as false.
		/// </summary>
		public virtual bool IsEncrypted(DpsDocument doc, byte[] docBuffer = null)
		{
			if (!doc.AppliedProcesses.HasFlag(SubProcessFlags.Identify))
				IdentifyFiletype(doc, docBuffer);

			if (!doc.Mapped)
				MapCategory(doc, docBuffer);

			IDecryptionFormat decryptor;
			if (doc.Decryptor == Decryptors.None)
				decryptor = DecryptionProvider.GetDecryptionFormat(doc.FileCat, doc.FileType, doc.OfficeCategory);
			else decryptor = DecryptionProvider.GetDecryptionFormat(doc.Decryptor);

			if (decryptor != null)
			{
				if (docBuffer != null)
					doc.IsEncrypted = decryptor.IsEncrypted(docBuffer);
				else doc.IsEncrypted = decryptor.IsEncrypted(doc.WorkingFile);
			}
			else doc.IsEncrypted = false;

			return doc.IsEncrypted ?? false;
		}

		/// <summary>
		/// With LimitExpanderToOneLevel set, only documents at depth 0 can be expanded.
		/// </summary>
		public virtual bool IsExpandable(DpsDocument doc, byte[] docBuffer = null)
		{
			if (doc.Depth > 0 && LimitExpanderToOneLevel) return false;

			if (!doc.Mapped)
				MapCategory(doc, docBuffer);

			return ExpanderMappings.AssociatedExpander(doc.FileCat) != Expanders.None;
		}

		public virtual void MapCategory(DpsDocument doc, byte[] docBuffer = null)
		{
			if (!doc.AppliedProcesses.HasFlag(SubProcessFlags.Identify))
			{
				IdentifyFiletype(doc, docBuffer); // identification also maps the category, so if it hasn't been identified, then identify it.
				return;
			}

			// The type is already known here, so only category, Office category and MIME type are
			// derived from it. FileType and FileTypeDesc stay unchanged.
			var ident = FileIdentityProvider.IdentifyFileType(doc.FileType);
			doc.FileCat = ident.FileCategory;
			doc.OfficeCategory = ident.OfficeCategory;
			doc.MimeType = ident.MimeType;
			doc.Mapped = true;
		}

		/// <summary>
		/// Each call creates its own unique subdirectory and file and records the path in
		/// doc.TempFile.
		/// </summary>
		public void PutBuffer(DpsDocument doc, byte[] buffer)
		{
			var dir = GenerateUniqueTemp();
			var name = Path.Combine(dir, GenerateUniqueFileName(doc.FileTitle));
			File.WriteAllBytes(name, buffer);
			doc.TempFile = name;
		}

		#endregion

		#region Protected Methods

		protected virtual ExpanderBase CreateSubExpander(DpsDocument forDocument, byte[] forDocumentBuffer = null)
		{
			if (!forDocument.Mapped)
				IdentifyFiletype(forDocument, forDocumentBuffer);

			bool isOst2013;

			// Walks from the document up through its parents and stops at the first one whose type
			// is OST 2013. An attachment inside a message inside such a store therefore yields
			// true.
			var doc = forDocument;
			do
			{
				isOst2013 = doc.FileType.IsOst2013(); //-- If the doc is within an ost 2013 context, then set the flag to use the OST 2013 expander, because OST 2013 expander has the ability to get more info via ItemProperties
				doc = doc.Parent;
			} while (!isOst2013 && doc != null);

			return CreateSubExpander(ExpanderMappings.AssociatedExpander(forDocument.FileCat), isOst2013);
		}

		protected ExpanderBase CreateTarExpander(TarExpander.TarCompressionTypes compressionType)
		{
			var targetExpander = new TarExpander(compressionType);

			InitializeExpander(this, targetExpander);

			return targetExpander;
		}

		/// <summary>
		/// A StartAtOffset of 0 or less is replaced with minOffset, and the method returns true. A
		/// positive offset outside the range fails. For example, a start of 600 with a range of 10
		/// to 500 adds a ParseException to the parent and returns false.
		/// </summary>
		protected bool ValidateContainerChunkStartingPoint(DpsDocument parentDoc, int minOffset, int maxOffset)
		{
			if (StartAtOffset > 0)
			{
				if (StartAtOffset < minOffset || StartAtOffset > maxOffset)
				{
					var message = $"Error opening {parentDoc.FileTitle}: Starting offset [{StartAtOffset}] is outside the mailstore item range [{minOffset}]-[{maxOffset}]";
					Log.Warning($"Error opening {parentDoc.FileTitle}: {message}");
					parentDoc.Exceptions.Add(new ParseException(FileCategory.OutlookStore, SubProcessFlags.Expand, message));
					return false;
				}
			}
			else StartAtOffset = minOffset;

			return true;
		}

		protected void OnPulse(DpsDocument doc = null)
		{
			Pulse?.Invoke(doc);
		}

		/// <summary>
		/// Adds an inventory entry to the parent's Chunks instead of expanding it, flagged with
		/// ContainerInventory.
		/// </summary>
		protected void DpsEmailFromContainerInventoryEntry(DpsDocument parentDoc, string entryId, string additionalData, int embedOffset)
		{
			var doc = parentDoc.NewOutlookEntryFromDataString(entryId, additionalData, embedOffset);

			doc.AppliedProcesses |= SubProcessFlags.ContainerInventory;

			parentDoc.Chunks.Add(doc);
		}

		/// <summary>
		/// Creates an already-mapped UFDR data-file chunk that carries the raw additionalData, and
		/// adds it to the parent's Chunks.
		/// </summary>
		protected void DpsDocFromUfdrChunk(DpsDocument parentDoc, string additionalData)
		{
			var doc = new DpsDocument(parentDoc)
			{
				SuperType = DpsItemSuperTypes.Edoc,
				FileCat = FileCategory.PriviDorUfdrDataFile,
				Mapped = true,
				AdditionalData = additionalData
			};

			doc.AppliedProcesses |= SubProcessFlags.ContainerInventory;

			parentDoc.Chunks.Add(doc);
		}

		#endregion

		#region Internal Methods

		/// <summary>
		/// Returns null for Expanders.None, or when the mappings create no expander. Otherwise the
		/// new expander receives this expander's shared state.
		/// </summary>
		internal virtual ExpanderBase CreateSubExpander(Expanders lister, bool isOst2013 = false)
		{
			if (lister == Expanders.None)
				return null;

			var expander = ExpanderMappings.CreateExpander(lister, PstExpanderOptions.PstIngestionTool, isOst2013);

			if (expander != null)
				InitializeExpander(this, expander);

			return expander;
		}

		/// <summary>
		/// Null or empty content creates no file. The directory is created in case TempDirectory
		/// does not exist yet. ContentSize is the character count.
		/// </summary>
		internal void PutContent(DpsDocument doc, string content)
		{
			if (string.IsNullOrEmpty(content))
				return;

			var tempDir = Path.Combine(TempDirectory, GenerateUniqueFileName(".txt"));
			Directory.CreateDirectory(Path.GetDirectoryName(tempDir));
			File.WriteAllText(tempDir, content, Encoding.UTF8);
			doc.ContentStorage = tempDir;
			doc.IsContentInStorage = true;
			doc.ContentSize = content.Length;
		}

		#endregion
		/// <summary>
		///   Copy default values, and reset the Expanded Items list.
		/// </summary>
		/// <param name="source">The expander to copy properties from</param>
		/// <param name="target">The expander to copy properties to</param>
		private static void InitializeExpander(ExpanderBase source, ExpanderBase target)
		{
			// The list and provider instances are shared, not copied. Event fields receive the
			// handlers subscribed at this moment; handlers added to the source later do not reach
			// the target.
			target.ExpandedItems = source.ExpandedItems;

			target.FileIdentityProvider = source.FileIdentityProvider;

			target.HashProvider = source.HashProvider;
			target.MailHashProvider = source.MailHashProvider;
			target.CommunicationHashProvider = source.CommunicationHashProvider;

			target.MetadataProvider = source.MetadataProvider;

			target.DecryptionProvider = source.DecryptionProvider;

			target.BeforeDocumentExpanded = source.BeforeDocumentExpanded;
			target.AfterDocumentExpanded = source.AfterDocumentExpanded;

			target.CheckForCancel = source.CheckForCancel;
			target.Pulse = source.Pulse;

			// The root is assigned before the directory, so the root setter's substitution cannot
			// overwrite the directory copied on the next line.
			target.TempDirectoryRoot = source.TempDirectoryRoot;
			target.TempDirectory = source.TempDirectory;

			target.ListingSubProcesses = source.ListingSubProcesses;
			target.ActiveFilters = source.ActiveFilters;
			target.RequiredMailHashFields = source.RequiredMailHashFields;

			target.MaxCompressedBuffer = source.MaxCompressedBuffer;
			target.MaxBuffer = source.MaxBuffer;
			target.MaxContentBuffer = source.MaxContentBuffer;

			target.MaxForegroundActionSize = source.MaxForegroundActionSize;
			target.BackgroundActionTimeout = source.BackgroundActionTimeout;

			target.RootUuid = source.RootUuid;

			target.HashEmailAttachments = source.HashEmailAttachments;
			target.HashArchiveItems = source.HashArchiveItems;
			target.ExpandEmailAttachments = source.ExpandEmailAttachments;

			target.EmailHashingVersion = source.EmailHashingVersion;

			target.IncludeMetadataInContent = source.IncludeMetadataInContent;
			target.ExtractExtendedMetadata = source.ExtractExtendedMetadata;
			target.ExtractCustomMetadataForPdf = source.ExtractCustomMetadataForPdf;
			target.ExtractCustomMetadataOffice = source.ExtractCustomMetadataOffice;
			target.ExtractExifMetadata = source.ExtractExifMetadata;
			target.CheckForImages = source.CheckForImages;
			target.ExpandCompoundDocuments = source.ExpandCompoundDocuments;

			target.InventoryContainers = source.InventoryContainers;
			target.MinContainerInventoryEntries = source.MinContainerInventoryEntries;
			target.MinMailstoreInventoryEntries = source.MinMailstoreInventoryEntries;
			target.MaxContainerIngestionAgents = source.MaxContainerIngestionAgents;

			target.IsMailStoreCachingEnabled = source.IsMailStoreCachingEnabled;
			target.IsArchiveCachingEnabled = source.IsArchiveCachingEnabled;
			target.LimitExpanderToOneLevel = source.LimitExpanderToOneLevel;

			target.PstExpanderOptions = source.PstExpanderOptions;
			target.NsfExpanderOptions = source.NsfExpanderOptions;
			target.ArchiveExpanderOptions = source.ArchiveExpanderOptions;
			target.UfdrExpanderOptions = source.UfdrExpanderOptions;

			target.ExtractDuringAnalysisOptions = source.ExtractDuringAnalysisOptions;
			// Assigned after MailHashProvider, so the setter updates the shared provider and not
			// the target's default one. EmailHashingVersion above relies on the same order.
			target.AnalysisPerformsAllHashing = source.AnalysisPerformsAllHashing;

			target.ParseHeadersForSmtpAddresses = source.ParseHeadersForSmtpAddresses;

			target.IsProcessThirtyTwoBit = source.IsProcessThirtyTwoBit;
			target.ExpanderProgressSize = source.ExpanderProgressSize;

			target.IdentifyHiddenText = source.IdentifyHiddenText;
		}

		/// <summary>
		/// All conditions must hold, including more than one ingestion agent. With the defaults, a
		/// container with 2 entries passes the entry check. One with 1 entry does not.
		/// </summary>
		public virtual bool ShouldInventoryContainer(long size = 0, long minimumSize = 0, int numEntries = 2, int minimumEntries = 2)
		{
			return (InventoryContainers && MaxContainerIngestionAgents > 1 && size >= minimumSize && numEntries >= minimumEntries);
		}

		protected void RunAction(Action action, long size)
		{
			// Inputs below MaxForegroundActionSize run inline on the caller's thread. A
			// 600000000-byte file exceeds the default of 524288000 and runs in the background.
			if (size < MaxForegroundActionSize)
			{
				action();
				return;
			}

			using (var cancellationTokenSource = new CancellationTokenSource())
			{
				var cancellationToken = cancellationTokenSource.Token;
				var watcher = Stopwatch.StartNew();

				//-- Large actions run in the background so that they can be aborted on cancellation or timeout.
				var task = Task.Run(() =>
				{
					try
					{
						// Cancelling the token aborts the worker thread that is running the
						// action. Disposing the registration when the action ends stops a later
						// Cancel from aborting a thread that has moved on.
						using (cancellationToken.Register(Thread.CurrentThread.Abort))
						{
							action();
						}
					}
					catch (ThreadAbortException e)
					{
						// Cancels blocking I/O still pending on this thread, then resets the abort
						// so the pool thread keeps running. The task then ends normally, not
						// faulted.
						CancelSynchronousIo(GetCurrentThread());
						Log.Info("The operation was canceled. " + e.ToLogMessage());
						Thread.ResetAbort();
					}
				}, cancellationToken);

				// Polls every 500 ms. Between polls it checks for session cancellation and the
				// timeout in seconds, and sends a Pulse so listeners see progress.
				while (Task.WaitAny(new Task[] { task }, 500) < 0)
				{
					if (Cancelled)
					{
						Log.Info("Session was cancelled. Canceling background action.");
						cancellationTokenSource.Cancel();
						task.Wait();
						throw new OperationCanceledException("Session was cancelled.");
					}

					if (watcher.Elapsed.TotalSeconds > BackgroundActionTimeout)
					{
						Log.Error("Background action timeout. Canceling action.");
						cancellationTokenSource.Cancel();
						task.Wait();
						throw new TimeoutException($"Background action timeout. It took longer than {BackgroundActionTimeout} seconds.");
					}

					OnPulse();
				}

				// Rethrows the action's own exception with its original stack trace, not the
				// AggregateException wrapper.
				if (task.IsFaulted)
				{
					Log.Warning(task.Exception.ToLogMessage());
					var info = ExceptionDispatchInfo.Capture(task.Exception.InnerException);
					info.Throw();
				}
			}
		}

		/// <summary>
		/// Logs when ignoreOffset is set or CurrentOffset is a multiple of ExpanderProgressSize.
		/// For example, StartAtOffset 100, CurrentOffset 150 and a size of 50 report 51 items. A
		/// size of 0 throws DivideByZeroException unless ignoreOffset is true.
		/// </summary>
		protected void ShowProgress(bool ignoreOffset)
		{
			// If ExpanderProgressSize is 1 we always show progress. 
			if (CurrentOffset >= StartAtOffset && (ignoreOffset || CurrentOffset % ExpanderProgressSize == 0))
				Log.Info($"Current container items processed by this agent: {(CurrentOffset - StartAtOffset + 1)}. Current offset: {CurrentOffset}");
		}

		#region Nested type: CheckForCancelDelegate

		/// <summary>
		/// Answers whether the session has been cancelled, and backs the Cancelled property.
		/// </summary>
		public delegate bool CheckForCancelDelegate();

		#endregion

		#region Nested type: ExpanderOutputDelegate

		public delegate void ExpanderOutputDelegate();

		#endregion

		#region Nested type: PulseDelegate

		/// <summary>
		/// Receives the document just expanded, or null for heartbeat pulses sent from RunAction.
		/// </summary>
		public delegate void PulseDelegate(DpsDocument doc = null);

		#endregion

		/// <summary>
		/// Returns a pseudo-handle for the calling thread, which RunAction passes to
		/// CancelSynchronousIo.
		/// </summary>
		[DllImport("kernel32.dll", CallingConvention = CallingConvention.Winapi)]
		static extern IntPtr GetCurrentThread();

		/// <summary>
		/// Win32 call that cancels synchronous I/O pending on the given thread, so an aborted
		/// background action does not stay blocked in a read.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool CancelSynchronousIo([In] IntPtr threadHandle);
	}
}
