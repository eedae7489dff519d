using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.Logging;
using IXVARO.Dps;
using IXVARO.Dps.Content;
using IXVARO.Dps.Hashing;
using IXVARO.Eda.Analytics;
using IXVARO.Eda.Models;
using IXVARO.EdaData;
using IXVARO.EdaData.Exports;
using IXVARO.EdaData.Inventory;
using IXVARO.EdaCommon.Util;
using Microsoft.Data.SqlClient;
using IXVARO.FileIdentification;
using Path = System.IO.Path;
using File = System.IO.File;
using FileStream = System.IO.FileStream;
using FileMode = System.IO.FileMode;
using FileAccess = System.IO.FileAccess;
using FileShare = System.IO.FileShare;
using SeekOrigin = System.IO.SeekOrigin;

namespace IXVARO.Eda.Processes.Export
{
	public class ExportDocumentReader : ExportSetReaderBase
	{

		#region Private Members

		private int _currentFamilyPid;
		private bool _isCurrentFamilyDuplicate;
		private string _selectSql;
		private IHashProvider _hashProvider;
		private ExportHeaderFormat _textHeaderFormat;
		private AttachmentData _attachmentData = new AttachmentData();
		private string _currentFamilyHash = "";

		#endregion

		#region Constructor

		public ExportDocumentReader(IEdaCase edaCase, EdaData.Exports.Export export)
			: base(edaCase, export)
		{
			var exportConfig = export.GetExportConfig();
			Numbering.IsAlphaNumericNumberingEnabled = exportConfig.AlphaNumericNumbering;

			SetEnabledBehaviors();

			_textHeaderFormat = exportConfig.TextHeaderFormat;

			// generate the select query used to populate the documents so it's available to any spawned tasks
			_selectSql = ExportSelectGenerator.GenerateSelect(ExportSelectGenerator.ReaderModes.Export,
				exportConfig.IncludeTextFiles);

			_hashProvider = new DefaultHashProvider
			{
				Algos = HashAlgorithms.Md5
			};
		}

        #endregion

        #region Public Methods

        public IEnumerable<ExportDocument> GetBatch(IEnumerable<int> ids, string tempDirectory)
		{
			if (!IsInitialized)
			{
				var initTimer = System.Diagnostics.Stopwatch.StartNew();
				// The ordinal starts one past the count of items already in the export. For
				// example, 120 existing items gives 121.
				BackupOrdinal = GetStartingExportOrdinal();

				InitializeLookups(false);
                IsInitialized = true;
				InitializationTime = initTimer.Elapsed;
			}

			if (ids == null || !ids.Any())
			{
				// This returns before the database or any enrichment is touched. Initialization
				// still runs once on the first call.
				return new ExportLoadFileDocument[0];
			}

			//
			// load document data based on the provided query
			//
			var dataReaderTimer = System.Diagnostics.Stopwatch.StartNew();

			IEnumerable<ExportDocument> docs = null;

			using (var conn = new SqlConnection(EdaCase.Connector.GenerateConnectionString(false, 5)))
			{
				
				Log.Trace($"exportId: {Export.ID}.");
				Log.Trace($"IDs: {string.Join(", ", ids)}.");
				Log.Trace($"SQL:\r\n{_selectSql}");

				var dynamicParameters = new DynamicParameters(new { exportId = Export.ID, ids });
				conn.Open();

				// The query runs inside the using block but the rows are enumerated after the
				// connection is disposed. This only works while Dapper's default buffered mode
				// loads every row before returning.
				docs = conn.Query<ExportLoadFileDocument>(_selectSql, dynamicParameters, commandTimeout: CommandTimeout);
			}

			//
			// enrich the data with some additional info such as attachment dates & languages
			//
			var includeAttachmentFields = EnabledBehaviors.HasFlag(ExportBehaviors.AttachmentFields);
			var includeLanguageFields = EnabledBehaviors.HasFlag(ExportBehaviors.LanguageFields);
			var langDatalookup = GetLanguageIdLookup(ids, includeLanguageFields);
			var embeddedMetadataHandler = new EmbeddedMetadataHandler();

            var fieldsConfigIncludeTextFiles = Export.GetExportConfig().IncludeTextFiles;
            foreach (var doc in docs)
			{
				try
				{
					SetStandardFields(doc);

                    if (fieldsConfigIncludeTextFiles)
					{
                        SetTextFiles(tempDirectory, doc, embeddedMetadataHandler);
                    }

                    if (includeLanguageFields)
					{
						// A lookup returns an empty sequence for a missing key, so a document
						// without language rows gets an empty Languages string instead of
						// throwing.
						var languageIds = langDatalookup[doc.EdaId];
						doc.Languages = string.Join(";", languageIds.Select(l => LangNameLookup.GetValueOrDefault(l, null))
							.Where(l => l != null));
					}

					if (Export.Type != ExportType.EDataTransfer)
					{
						if (includeAttachmentFields)
						{
							if (doc.IsAttachment || doc.HasAttachments)
							{
								// Attachment data is cached for the last family seen, so
								// consecutive members of one family cost a single query. A null
								// result forces a fresh lookup for the next attachment document.
								if (_attachmentData == null || _attachmentData.FamilyPid != doc.FamilyPid)
								{
									_attachmentData = GetAttachmentData(doc.FamilyPid);
								}

								// set the field if we were able to find the doc
								if (_attachmentData != null)
								{
									// Only the family parent (EdaId equal to FamilyPid) receives
									// the attachment list. Every member receives the parent key
									// and the range.
									if (doc.EdaId == doc.FamilyPid)
									{
										doc.AttachList = _attachmentData.AttachKeyList;
									}
									doc.AttachParent = _attachmentData.AttachKeyParent;
									doc.AttachRange = _attachmentData.AttachKeyRange;
								}
							}
						}
					}

                    if (EnabledBehaviors.HasFlag(ExportBehaviors.DuplicateFields))
                    {
                        SetFamilyHash(doc);
                    }
                }
				catch (Exception e)
				{
					Log.Error("GetBatch failure @ Id: " + doc.EdaId + "\tFullPath: " + doc.FullPath +
						Environment.NewLine + e);
					throw;
				}
			}

            if (EnabledBehaviors.HasFlag(ExportBehaviors.DuplicateFields))
            {
                SetDuplicateFields(docs);
            }

            TotalFetchTime = TotalFetchTime.Add(dataReaderTimer.Elapsed);
            return docs;
        }

        #endregion

        private ILookup<int, int> GetLanguageIdLookup(IEnumerable<int> inventoryIdsInBatch, bool includeLanguageFields)
		{
            if (!includeLanguageFields || inventoryIdsInBatch == null || !inventoryIdsInBatch.Any())
            {
                return new List<InventoryItemLanguage>().ToLookup(k => k.InventoryID, v => v.LanguageID);
            }

            var languages = EdaCase.InventoryItemLanguageModel.GetLanguagesForDocuments(inventoryIdsInBatch);
            return !languages.Any()
				? new List<InventoryItemLanguage>().ToLookup(k => k.InventoryID, v => v.LanguageID)
				: languages.ToLookup(k => k.InventoryID, v => v.LanguageID);
        }

		#region Text/Header methods

		private void SetTextFiles(string tempDirectory, ExportDocument doc, EmbeddedMetadataHandler headerHandler)
		{
			// The provider is shared across documents, so it must be reset or the previous
			// document's data would feed into this hash.
			_hashProvider.Reset();

			var msgClass = DpsEmail.GetMessageClassMapping(doc.MsgClass);

			// for email, only extract the message class
			// for non-email, if the text is available and content headers are specified
			var getContentHeaders = (doc.IsEmail && msgClass == MessageClassMappings.Note || !doc.IsEmail)
									&& _textHeaderFormat != ExportHeaderFormat.None;

			// trim the headers from the front of text
			var stripHeaders = true;

			// if this is a text file
			if (doc.TextIsFile)
			{
				// verify we can get to the text and if so, calculate the hash
				var textFile = Path.Combine(EdaCase.HomeDir, doc.Text);
				if (File.Exists(textFile))
				{
					// if we're getting the content headers, we need to insert them into the text file
					long insertHeaderDelimiterOffset = 0;
					if (getContentHeaders)
					{
						insertHeaderDelimiterOffset = ContentHeaders.FindHeaderDelimiterOffsetInTextFile(textFile);
						doc.ContentHeaders = doc.IsEmail
											 ? headerHandler.GetEmailHeaderText(doc, EdaCase.Properties.TimeZoneId)
											 : headerHandler.GetDocumentHeaderText(doc);

						// no need to strip them since we're inserting them
						stripHeaders = false;
					}

					// if we got something to insert (if this was an email containing nothing...there'd be nothing to insert)
					if (!string.IsNullOrEmpty(doc.ContentHeaders))
					{
						var newFileName = Path.GetRandomFileName();
						var outFile = Path.Combine(tempDirectory, newFileName);
						// The original text file is only read. The merged text goes to a randomly
						// named temp file, and doc.Text is repointed to that file name, relative
						// to tempDirectory.
						using (var positionStream = new FileStream(textFile, FileMode.Open, FileAccess.Read, FileShare.Read)) // inventory-controlled text file path
						{
							using (var tempStream = new FileStream(outFile, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read)) // control-generated file path
							{
								// seek insertion point if needed
								if (insertHeaderDelimiterOffset > 0)
								{
									positionStream.Seek(insertHeaderDelimiterOffset, SeekOrigin.Begin);
								}

								ContentHeaders.AddHeaderToContentFile(tempStream, positionStream, doc.ContentHeaders,
									stripHeaders);
							}
						}

						// change the read location to the temp file
						textFile = outFile;
						doc.Text = newFileName;
					}
				}

				// hash the file in place of the text
				if (File.Exists(textFile)) _hashProvider.HashFile(textFile);
			}
			else
			{
				// the text is held in the db, so strip headers from the string before generating the hash
				if (getContentHeaders)
				{
					// if other properties such as ContentHeaders have been set, we know this call didn't come from Relativity, since its call wouldn't be setting those fields
					if(string.IsNullOrEmpty(doc.ContentHeaders))
					{
						doc.Text = headerHandler.StripMetadataHeaders(doc.Text, true);
					}

					doc.ContentHeaders = doc.IsEmail
										 ? headerHandler.GetEmailHeaderText(doc, EdaCase.Properties.TimeZoneId)
										 : headerHandler.GetDocumentHeaderText(doc);

					// don't strip headers in the text_ field, since we've already stripped them
					stripHeaders = false;
				}

				// add the headers to the text *in the db*
				if (!string.IsNullOrEmpty(doc.ContentHeaders))
				{
					// When headers were just built, stripHeaders is false because the text was
					// already stripped above. When headers came from elsewhere, any headers
					// already in the text are stripped before the new ones are inserted.
					doc.Text = ContentHeaders.AddHeaderToContent(doc.Text, doc.ContentHeaders, stripHeaders);
				}

				// hash the text
				_hashProvider.HashString(doc.Text);
			}

			// make sure the hash isn't null
			doc.TextHash = _hashProvider.Md5Hash ?? "";
		}

		#endregion

		#region Duplicate methods

		private void SetFamilyHash(ExportDocument doc)
        {
	        // Family hash and duplicate flag are cached for one family at a time. The batch is
	        // assumed to keep family members next to each other. If families are interleaved, the
	        // same family is simply looked up again; the result stays the same, only the work is
	        // repeated.
	        if (_currentFamilyPid != doc.FamilyPid)
	        {
		        // if the document has a hash, use that instead of querying db for the duplicate
		        if (string.IsNullOrEmpty(doc.Hash))
		        {
			        var dupInfo = EdaCase.InventoryItemModel.GetDuplicateInfo(doc.FamilyPid);
					// A null result from GetDuplicateInfo gives an empty hash and a non-duplicate
					// family. Trimming keeps the hash matchable against the trimmed keys built in
					// SetDuplicateFields.
					_currentFamilyHash = (dupInfo?.Hash ?? string.Empty).Trim();
			        _isCurrentFamilyDuplicate = dupInfo?.Duplicate > 0;
		        }
		        else
		        {
			        _currentFamilyHash = doc.Hash.Trim();
			        _isCurrentFamilyDuplicate = doc.IsDuplicate;
		        }

		        _currentFamilyPid = doc.FamilyPid;
	        }

	        // store the values on the document
	        doc.FamilyHash = _currentFamilyHash;
	        doc.IsFamilyDuplicate = _isCurrentFamilyDuplicate;
        }

        private void SetDuplicateFields(IEnumerable<ExportDocument> docs)
        {
	        // Callers may pass an enumerable that is re-evaluated on each pass. GetBatch passes
	        // the already-materialized Dapper result, so the fields set in its loop are still
	        // present here.
	        if (docs.IsNullOrEmpty()) return;

	        // look up the duplicates for the documents
            var collectionInfo = GetDuplicateData(docs);

			// grab the parental info for each document family
			var parents = collectionInfo.GroupBy(dup => dup.Hash).Where(grp => grp.Count() > 1)
				.Select(grp => grp.FirstOrDefault(i => i.Duplicate == 0));
			var hasParents = parents.Any();

			// determine if any of the collection items are a duplicate
			var hasChildren = collectionInfo.Any(d => d.Duplicate != 0);
			if (!hasParents && !hasChildren) return;

			// set names for good (not-bad) dups (those that can get branded)
			var parentNames = new Dictionary<string, string>();
			var parentPaths = new Dictionary<string, string>();
			var parentIds = new Dictionary<string, int>();
			if (hasParents)
			{
				foreach (var parent in parents)
				{
					if (parent != null)
					{
						// Keys are trimmed here, but docs are later looked up by FamilyHash. That
						// only matches when FamilyHash was trimmed too, or already had no
						// surrounding spaces.
						var key = parent.Hash.Trim();
						// Dictionary.Add throws on a repeated key. The GroupBy is on the untrimmed
						// hash, so two hashes that differ only by surrounding whitespace would
						// collide here.
						parentIds.Add(key, parent.Id);
						parentNames.Add(key, CustodianLookup[parent.CustodianId]);
						var parentPath = GetDuplicatePath(parent);
						parentPaths.Add(key, parentPath);
					}
				}
			}

			// initialize empty holders for good (not-bad) dup names (those that can get branded)
			var childNames = new Dictionary<string, string>();
			var childPaths = new Dictionary<string, string>();

			// set metadata fields for good (not-bad) dups (those that can get branded)
			if (hasChildren)
			{
				// initialize the dictionary we'll use to store hash whose names we've set
				var childNameTracker = new Dictionary<string, HashSet<string>>();
				var childPathTracker = new Dictionary<string, HashSet<string>>();

				// cycle through the documents and set custodian names where the hash exists
				foreach (var child in collectionInfo.Where(d => d.Duplicate != 0))
				{
					var parentKey = child.Hash.Trim();

					// set custodian names
					var childName = EscapeListFieldValue(CustodianLookup[child.CustodianId]);
					// Each HashSet removes repeated custodians and paths per hash. For example,
					// three child copies held by custodians B, A and B produce "A;B" after the
					// ordering below.
					if (childNameTracker.ContainsKey(parentKey))
					{
						if (!childNameTracker[parentKey].Contains(childName)) childNameTracker[parentKey].Add(childName);
					}
					else
					{
						childNameTracker.Add(parentKey, new HashSet<string> { childName });
					}

					// set custodian paths
					var childPath = GetDuplicatePath(child);
					childPath = EscapeListFieldValue(childPath);
					if (childPathTracker.ContainsKey(parentKey))
					{
						if (!childPathTracker[parentKey].Contains(childPath)) childPathTracker[parentKey].Add(childPath);
					}
					else
					{
						childPathTracker.Add(parentKey, new HashSet<string> { childPath });
					}
				}

				// build the dictionaries from the dictionaries / hashset so that lookups against docs are easy
				childNames = childNameTracker.ToDictionary(k => k.Key, v => string.Join(";", v.Value.OrderBy(n => n)));
				childPaths = childPathTracker.ToDictionary(k => k.Key, v => string.Join(";", v.Value.OrderBy(n => n)));
			}

			// cycle through the docs and set the appropriate dupe fields
			foreach (var doc in docs)
            {
				// A duplicate document, or any member of a duplicate family, points back to its
				// parent and never lists other custodians. Only the parent side gets HasDuplicate
				// and the custodian lists.
				if (doc.IsDuplicate || doc.IsFamilyDuplicate)
				{
					doc.HasDuplicate = false;
					doc.DupParentName = parentNames.GetValueOrDefault(doc.FamilyHash, null) ?? "";
					doc.DupParentPath = parentPaths.GetValueOrDefault(doc.FamilyHash, null) ?? "";
					doc.DupId = parentIds.GetValueOrDefault(doc.FamilyHash, 0);
					// If no parent was found in this collection, EDL compatibility falls back to
					// the document's own IXVARO parent duplicate id.
					if (doc.DupId == 0 && EdaCase.Properties.EDLCompatibilityEnabled)
					{
						doc.DupId = doc.IxvaroParentDupId;
					}
				}
				else if (parentNames.ContainsKey(doc.FamilyHash))
				{
					doc.HasDuplicate = true;
					doc.DupCustNames = childNames.GetValueOrDefault(doc.FamilyHash, null) ?? "";
					doc.DupCustPaths = childPaths.GetValueOrDefault(doc.FamilyHash, null) ?? "";
					// The indexer is safe only because parentNames and parentIds are always filled
					// together with the same key.
					doc.DupId = parentIds[doc.FamilyHash];
				}
            }
        }

        private ICollection<DuplicateData> GetDuplicateData(IEnumerable<ExportDocument> docs)
        {
            var hashes = docs.Where(d => !string.IsNullOrEmpty(d.FamilyHash)).Select(d => d.FamilyHash).Distinct();

            var collectionInfo = EdaCase.InventoryItemModel.GetDuplicatesForHashes(hashes)
                .Select(i => new DuplicateData
                {
                    Id = i.InventoryId,
                    CustodianId = i.CustodianId,
                    SourceId = i.SourceId,
                    DirectoryId = i.DirectoryId,
                    FamilyPid = i.FamilyPid,
                    Duplicate = i.Duplicate,
                    Hash = i.Hash,
                    Originator = (FileCategory)i.Originator,
                    MailStoreId = i.MailStoreId,
                    CompositeName = i.CompositeName,
                })
                .OrderBy(x => x.Hash).ThenByDescending(x => x.Duplicate);

            return collectionInfo.ToList();
        }

        private string GetDuplicatePath(DuplicateData dupeData)
        {
            var custodianName = CustodianLookup[dupeData.CustodianId];

            var sourceInfo = SourceInfoLookup[dupeData.SourceId];
            var sourceName = sourceInfo == null ? string.Empty : sourceInfo.SourceName;
            var sourcePath = sourceInfo == null ? string.Empty : sourceInfo.SourcePath;

            // The source path is removed from the lower-cased directory, so the directory becomes
            // relative to the source. The result is always lower-case.
            var directory = DirectoryLookup[dupeData.DirectoryId].StripBackslash().ToLower().Replace(sourcePath.ToLower(), string.Empty);

            // Scanned documents are a special case, use all directories in the CompositeName rather than the directory listed from the inventory item
            var dupPath = dupeData.CompositeName.Replace("?", "\\").GetDirectoryNameSafe();

            return custodianName.CombinePathSafe(sourceName).CombinePathSafe(directory).CombinePathSafe(dupPath);
        }

        /// <summary>
        /// If the value contains the ';' list delimiter, replace each instance with the delimiter escape
        /// </summary>
        /// <param name="value">The value to escape.</param>
        private static string EscapeListFieldValue(string value)
        {
            // The value must not be null. Custodian names and paths reaching here are assumed to
            // be non-null.
            if (value.Contains(';'))
            {
                return value.Replace(";", ListFieldDelimiterEscape);
            }

	        return value;
        }
        #endregion

        private int GetStartingExportOrdinal()
        {
	        var exportItemCount = EdaCase.ExportItemsModel.GetCountOfItemsInExport(
		        Export.ID, false, true, false, false, false);

	        return exportItemCount + 1;
        }

        #region Attachment methods

        private AttachmentData GetAttachmentData(int familyPid)
        {
	        return EdaCase.ExportItemsModel.GetExportAttachmentData(Export.ID, familyPid);
        }

        #endregion

        private class DuplicateData
        {
            public int Id { get; set; }
            public int CustodianId { get; set; }
            public int SourceId { get; set; }
            public int DirectoryId { get; set; }
            public int FamilyPid { get; set; }
            public int Duplicate { get; set; }
            public string Hash { get; set; }
            public FileCategory Originator { get; set; }
            public int MailStoreId { get; set; }
            public string CompositeName { get; set; }

            public DuplicateData()
            {
                // Hash defaults to empty rather than null so that Trim and GroupBy on it never see
                // null from a default instance.
                Hash = "";
            }
        }
    }
}
