using System;
using System.Collections.Generic;
using System.Linq;
using IXVARO.IxvaroInterop.Fields;
using IXVARO.IxvaroInterop.Files;
using IXVARO.IxvaroInterop.Pages;
using IXVARO.IxvaroInterop.Repositories;

using VELMELIA.GenUtils.Extensions;

namespace IXVARO.IxvaroInterop.Document
{
    /// <summary>
    /// Managers for handling documents.
    /// </summary>
    public class DocumentManager
    {
        private readonly DocumentRetrieverFactory _documentRetrieverFactory;
        private readonly FilePathHelper _filePathHelper;
        private readonly FolderManager _folderManager;
        private readonly FieldManager _fieldManager;
        private readonly IDocumentRepository _repository;
        private readonly Func<int, string, PageManager, IField<string>, TextState, string, FileManager> _getFileManager;
        private IDictionary<int, int> _edaIdLookup = new Dictionary<int, int>();

        /// <summary>
        /// Construct a IXVARO document manager
        /// </summary>
        /// <param name="repository">Document repository.</param>
        /// <param name="filePathHelper">A FilePathHelper instance.</param>
        /// <param name="folderManager">A FolderManager instance.</param>
        /// <param name="documentRetrieverFactory">A DocumentRetrieverFactory object.</param>
        /// <param name="fieldManager">A FieldManager for creating field collections.</param>
        /// <param name="getFileManager">A function to get files relating to a document.</param>
        internal DocumentManager(IDocumentRepository repository, FilePathHelper filePathHelper,
            FolderManager folderManager,
            DocumentRetrieverFactory documentRetrieverFactory, FieldManager fieldManager,
            Func<int, string, PageManager, IField<string>, TextState, string, FileManager> getFileManager)
        {
            if (repository == null)
                throw new ArgumentNullException("repository");
            if (filePathHelper == null)
                throw new ArgumentNullException("filePathHelper");
            if (documentRetrieverFactory == null)
                throw new ArgumentNullException("documentRetrieverFactory");
            if (fieldManager == null)
                throw new System.ArgumentNullException("fieldManager");
            if (getFileManager == null)
                throw new System.ArgumentNullException("getFileManager");

            _repository = repository;
            _filePathHelper = filePathHelper;
            _documentRetrieverFactory = documentRetrieverFactory;
            _fieldManager = fieldManager;
            _getFileManager = getFileManager;
            _folderManager = folderManager;
        }

        #region Methods (Public)

        /// <summary>
        /// Attach an image one a single-doc record to another single-doc record.  Assumption, both parent and child are
        /// top level images on the same ImageDirectoryID
        /// </summary>
        /// <param name="parentId">Database ID of the parent document</param>
        /// <param name="childId">Database ID of the child document, which is the new attachment</param>
        public void AttachDocument(int parentId, int childId)
        {
            _repository.AttachDocument(parentId, childId);
        }

        /// <summary>
        /// Retrieves all documents in the dataset.
        /// </summary>
        /// <returns>Sequence of <see cref="ConcreteIxvaroDocument" /></returns>
        /// <remarks>Documents will be returned in batches of 1,000.</remarks>
        public IEnumerable<ConcreteIxvaroDocument> GetAll()
        {
            // Uses the factory default batch size of 1000 ids per repository call.
            return _documentRetrieverFactory.GetDocumentRetriever(_repository.GetAllDocumentIds(), _fieldManager.GetFieldCollection);
        }

        /// <summary>
        /// Gets documents that have a specified tag
        /// </summary>
        /// <param name="tagName">Full path to the tag</param> 
        /// <param name="includeFamily">A boolean that determines whether or not the related documents (attachments, etc.) will be included in the results</param>
        /// <param name="tagValue"> Indicates if we want documents with this tag set to true or false (default is true)</param>
        /// <returns>An IEnumerable of ConcreteDocuments</returns>
        /// <remarks>Documents will be returned in batches of 1,000.  
        /// None of the returned documents will have file paths associated to them (use GetDocBatch)</remarks>
        public IEnumerable<ConcreteIxvaroDocument> GetDocsByTagName(string tagName, bool tagValue = true, bool includeFamily = true)
        {
            return _documentRetrieverFactory.GetDocumentRetriever(_repository.GetDocIdsWithTag(tagName, tagValue, includeFamily), _fieldManager.GetFieldCollection);
        }

        /// <summary>
        /// Gets documents in this library (will not bring back shell docs)
        /// lastPath and lastDocOrder indicate where to begin retreiving
        /// </summary>
        /// <param name="batchSize">How many documents should be returned for each iteration on the yield</param>
        /// <param name="lastPath">The last path of the document is going to come back, so the next batch can start after that</param>
        /// <param name="lastDocOrder">The last DocOrder of the document in the folder, so the next batch can start after that</param>
        /// <param name="includeFamily">A boolean that determines whether or not the related documents (attachments, etc.) will be included in the results</param>
        /// <returns>An IEnumerable of ConcreteDocuments</returns>
        /// <remarks>None of the returned documents will have file paths associated to them (use GetDocBatch)</remarks>        
        public IEnumerable<ConcreteIxvaroDocument> GetDocBatch(int batchSize, string lastPath, int lastDocOrder, bool includeFamily = true)
        {
            ValidateBatchInputs(batchSize, lastDocOrder);
            // A null batch size loads all ids returned for this page in one repository call; the
            // page size is already bounded by batchSize.
            return _documentRetrieverFactory.GetDocumentRetriever(_repository.GetDocBatchIds(batchSize, lastPath, lastDocOrder, includeFamily), _fieldManager.GetFieldCollection, null);
        }

        /// <summary>
        /// Gets a batch of up to batchSize documents in this library that need to be run through the Eda plugin.
        /// </summary>
        /// <param name="batchSize">How many documents should be returned.</param>
        /// <param name="lastPath">The last path of the document.</param>
        /// <param name="lastDocOrder">The DocOrder of the last document.</param>
        /// <param name="tagName">The full path of the tag.</param>
        /// <param name="tagValue">Specifies if we want documents with this tag set to true or false (default is true).</param>
        /// <param name="includeFamily">A boolean that determines whether or not the related documents (attachments, etc.) will be included in the results (default is true).</param>
        /// <returns>An IEnumerable of ConcreteDocuments.</returns>
        /// <remarks>None of the returned documents will have file paths associated to them (use GetDocBatch).</remarks>
        public IEnumerable<ConcreteIxvaroDocument> GetDocBatchByTagName(int batchSize, string lastPath, int lastDocOrder, string tagName, bool tagValue = true, bool includeFamily = true)
        {
            ValidateBatchInputs(batchSize, lastDocOrder);
            // As in GetDocBatch, the whole page of ids is loaded in one call instead of batches of
            // 1000.
            return _documentRetrieverFactory.GetDocumentRetriever(_repository.GetDocBatchIdsWithTag(batchSize, lastPath, lastDocOrder, tagName, tagValue, includeFamily), _fieldManager.GetFieldCollection, null);
        }

        /// <summary>
        /// Gets documents by a list of doc IDs using the stored procedure specialDocIDsLoad
        /// </summary>
        /// <param name="docIds">An IEnumberable of integers that contains the list of IXVARO Database IDs to retrieve</param>
        /// <param name="includeFamily">A boolean that determines whether or not the related documents (attachments, etc.) will be included in the results</param>
        /// <returns>An IEnumerable of ConcreteDocuments</returns>
        /// <remarks>Documents will be returned in batches of 1,000.</remarks>
        public IEnumerable<ConcreteIxvaroDocument> GetDocsByIdList(IEnumerable<int> docIds, bool includeFamily = true)
        {
            return _documentRetrieverFactory.GetDocumentRetriever(_repository.GetDocIdsByList(docIds, includeFamily), _fieldManager.GetFieldCollection);
        }

        /// <summary>
        /// Gets document counts for a folder or for a specific tag and all documents and all attachment families under the specified folder.
        /// </summary>
        /// <param name="tagName">The full path of the folder to get counts for</param>
        /// <param name="tagValue">Indicates if we want documents with this tag set to true or false (default is true).</param>
        /// <param name="includeFamily">A boolean that determines whether or not the related documents (attachments, etc.) will be included in the results (default is true).</param>
        /// <returns>A DocumentCounts object containing the total doc count, # of documents that have natives, # with OCR files, text files, overall # of images, and image docs</returns>
        public DocumentCounts GetDocumentCounts(string tagName = null, bool tagValue = true, bool includeFamily = true)
        {
            return _repository.GetDocumentCounts(tagName, tagValue, includeFamily);
        }

        /// <summary>
        /// Gets a list of the total number of documents in each folder of the database.
        /// </summary>
        public IList<FolderDocumentCount> GetFolderDocumentCounts()
        {
            return _repository.GetFolderDocumentCounts();
        }

        /// <summary>
        /// Gets the full path to the Native File for a IXVARO document.
        /// This string encapsulates the path to the ImageDrive, ImageDirectory,
        /// and the path to the image in the library/. 
        /// </summary>
        /// <param name="doc">A IXVARO document, extracted from the database with GetDocument</param>
        /// <returns>A string representing the full path of the Native File of this document.</returns>
        public string GetNativeFilePathForDocument(ConcreteIxvaroDocument doc)
        {
            return _filePathHelper.GetNativeFilePathForDocument(doc);
        }

        /// <summary>
        /// Gets the complete record for a document, by IXVARO Database ID.
        /// </summary>
        /// <param name="ixvaroId">IXVARO Document Id.</param>
        /// <returns>A ConcreteIxvaroDocument, which contains all information about a document.</returns>
        public ConcreteIxvaroDocument GetDocument(int ixvaroId)
        {
            IList<ConcreteIxvaroDocument> docs = _repository.GetDocuments(new[] { ixvaroId }, _fieldManager.GetFieldCollection);
            // Returns null when the id matches no document instead of throwing.
            return docs == null || !docs.Any() ? null : docs.First();
        }

        /// <summary>
        /// Gets the complete record for a document, by EDA Document ID.
        /// </summary>
        /// <param name="edaDocumentId">EDA Document Id.</param>
        /// <returns>A ConcreteIxvaroDocument, which contains all information about a document.</returns>
        public ConcreteIxvaroDocument GetDocumentByEdaId(int edaDocumentId)
        {
            int id = _repository.GetDocumentId(edaDocumentId);

            // The repository reports a missing EDA id as -1, which maps to a null result here.
            return id != -1 ? GetDocument(id) : null;
        }

        /// <summary>
        /// Gets the complete record for a document, by unique file identifier file guid.
        /// </summary>
        /// <param name="docGuid"></param>
        /// <returns>A ConcreteIxvaroDocument, which contains all information about a document.</returns>
        public ConcreteIxvaroDocument GetDocumentByGuid(Guid docGuid)
        {
            int id = _repository.GetDocumentId(docGuid);

            return id != -1 ? GetDocument(id) : null;
        }
        /// <summary>
        /// Create a document record from a IxvaroDocument.  The IxvaroDocument is a local object that
        /// exists outside of the context of the IXVARO database.  This routine will insert the local document (doc)
        /// into the database and return back a ConcreteIxvaroDocument, which is an authoritative instance representing
        /// the document's DatabaseId obtained with the insert.
        /// 
        /// IMPORTANT:
        /// This method will create a folder marked by doc's RecordPath.  doc.RecordPath cannot contain the following
        /// characters: &lt; &gt; * ? " : 
        /// </summary>
        /// <param name="doc">A IxvaroDocument object with metadata for the document.</param>
        /// <returns>A ConcreteIxvaroDocument object for the document, which was created in the database.</returns>
        public ConcreteIxvaroDocument Create(IxvaroDocument doc)
        {
            // The folder is created before the insert, so an invalid RecordPath throws before any
            // database row is written.
            _folderManager.CreateFoldersForDocument(doc);
            int id = _repository.InsertDocument(doc);
            // The returned document reuses the caller's field collection, and the constructor then
            // clears the modified flags on its concrete fields. If the fields are not a
            // FieldCollection, the cast yields null.
            return new ConcreteIxvaroDocument(
                id
                , doc.Fields
                ,
                _getFileManager(id, doc.RecordPath, PageManager.Empty
                        , (MemoField)doc.Fields["TextFilePath"], TextState.Unknown, ""),
                PageManager.Empty
                );
        }

        /// <summary>
        /// Create NEW document record in memory only and no record is created in the database.
        /// You must create this document before using this new record.
        /// 
        /// IMPORTANT:
        /// RecordPath must be specified, otherwise an exception will be thrown!
        /// doc.RecordPath cannot contain the following
        /// characters: &lt; &gt; * ? " : 
        /// </summary>
        /// <param name="recordPath">Represents location of a document in IXVARO database.</param>
        /// <returns>A IXVARO document.</returns>
        public IxvaroDocument NewDocument(string recordPath)
        {
            // Validates first so a bad path fails here rather than later in Create.
            FilePathHelper.ValidateRecordPath(recordPath);

            FieldCollection fields = _fieldManager.GetFieldCollection();

            fields["Path"].Value = recordPath;

            return new IxvaroDocument(fields);
        }

        /// <summary>
        /// Writes the changes of a document to the database and clears its modification flags.
        /// </summary>
        /// <param name="doc">The document to update</param>
        /// <param name="updatePages">Whether the pages of the document are updated as well (default is true)</param>
        public void Update(ConcreteIxvaroDocument doc, bool updatePages = true)
        {
            _repository.UpdateDocument(doc, updatePages);
            // Flags are cleared only after the repository call returns; if the update throws, the
            // document stays marked modified and can be retried.
            doc.ResetModificationFlags();
        }

        /// <summary>
        /// Updates all parent and duplicate fields of docs that are in a family that has 
        /// a doc with the given Family Id.
        /// </summary>
        /// <param name="ixvaroParentDupId">IXVARO document id of the parent/dup doc</param>
        public void UpdateIxvaroParentDupFamily(int ixvaroParentDupId)
        {
            _repository.UpdateIxvaroParentDupFamily(ixvaroParentDupId);
        }

        /// <summary>
        /// Updates doc order for all documents in a session and all attachment documents in that session
        /// </summary>
        /// <param name="sessionId">Session Id of the documents to update</param>
        public void UpdateDocOrderForDocumentsInSession(int sessionId)
        {
            _repository.UpdateDocOrderForDocumentsInSession(sessionId);
        }

        /// <summary>
        /// Finds all documents with the given edadocids and casegid, and stores them in an
        /// internal dictionary lookup for easier retrieval.  Calling DocumentExists or GetIxvaroId
        /// will return the values of this query directly.  It is recommended that the edadocids
        /// be sorted in ascending order.  The result replaces any values currently
        /// in the EdaIdLookup.
        /// </summary>
        /// <param name="edaIds">Collection of EdaDocIds to search for</param>
        /// <param name="edaCaseGuid">EDA Case GUID</param>
        /// <param name="edaDelDocMap">EDA Case map of deleted docs</param>
        /// <remarks>All matches are between this database and the input EDA case.  EDA ids
        /// which occur in another case are not matches.</remarks>
        public void UpdateEdaIdLookup(IEnumerable<int> edaIds, string edaCaseGuid, IDictionary<int, int> edaDelDocMap)
        {
            // Replaces the whole lookup rather than merging, so entries added earlier by
            // AddEdaIdLookup are dropped.
            _edaIdLookup = _repository.GetEdaIdLookup(edaIds, edaCaseGuid, edaDelDocMap);
        }

        /// <summary>
        /// Adds a doc to the EdaIdLookup that is cached locally.  Will replace the Ixvaro Id if the EDA Id exists.
        /// </summary>
        /// <param name="edaId">EDA Id of document.</param>
        /// <param name="ixvaroId">IXVARO Id of document.</param>
        public void AddEdaIdLookup(int edaId, int ixvaroId)
        {
            // The indexer overwrites an existing entry instead of throwing on a duplicate EDA id.
            _edaIdLookup[edaId] = ixvaroId;
        }

        /// <summary>
        /// Determines if a given eda id is in the EdaIdLookup list.  DocumentManager.UpdateEdaIdLookup
        /// is required to be called before using this method.
        /// </summary>
        /// <param name="edaId">Id to find</param>
        public bool DocumentExists(int edaId)
        {
            return _edaIdLookup.ContainsKey(edaId);
        }

        /// <summary>
        /// Gets the IXVARO document ID for an EDA document ID.  DocumentManager.UpdateEdaIdLookup is required to be called
        /// before using this method.
        /// </summary>
        /// <param name="edaId">Id to find.</param>
        public int GetIxvaroId(int edaId)
        {
            // Throws KeyNotFoundException for an id not in the lookup; check DocumentExists first.
            return _edaIdLookup[edaId];
        }

        #endregion


        /// <summary>
        /// Resets the fields/document properties
        /// </summary>
        /// <param name="doc">The document</param>
        public void ResetExtendedProperties(ConcreteIxvaroDocument doc)
        {
            // Rows are deleted in the database before the in-memory flags are cleared, so a
            // failing delete leaves the flags as they were.
            _repository.DeleteExtendedProperties(doc);
            doc.ResetExtendedFields();
        }

        /// <summary>
        /// Update UpdateErrorField property for a given document
        /// </summary>
        /// <param name="ixvaroId">Identifier of the document needs to be updated</param>
        /// <param name="errorMessage">Error message to be updated</param>
        public void UpdateError(int ixvaroId, string errorMessage)
        {
            _repository.UpdateError(ixvaroId, errorMessage);
        }

        /// <summary>
        /// Get the different files postprocessed for all documents.
        /// listing all documents by IXVARO ids
        /// </summary>
        /// <param name="ixvaroIds">list of IXVARO ids of document for which files to be fetched</param> 
        public IEnumerable<DocumentFiles> GetDocumentFiles(IEnumerable<int> ixvaroIds)
        {
            // The final true selects lookup by IXVARO id; GetDocumentFilesByEdaId passes false for
            // EDA ids.
            var documents = _repository.GetDocumentsWithFileFields(ixvaroIds.ToArray(), _fieldManager.GetDocFilesFieldCollection, true);

            // An empty or null result gives an empty list, never null.
            return documents.IsNullOrEmpty()
                ? new List<DocumentFiles>()
                : documents.Select(ixvaroDoc => ixvaroDoc).Select(d => new DocumentFiles
                {
                    Id = d.Id,
                    IndexedFile = d.Files.IndexFile.Path,
                    IndexPath = d.IndexPath != null && d.IndexPath.Length > 0 ? _filePathHelper.GetndexRootDirectory.CombinePathSafe(d.IndexPath) : string.Empty,
                    Files = d.Files.DocumentFiles
                }).ToList();
        }

        /// <summary>
        /// Get the different files postprocessed for all documents.
        /// listing all documents by Eda ids
        /// </summary>
        /// <param name="edaIds">list of eda ids for which files to be fetched</param> 
        public IEnumerable<DocumentFiles> GetDocumentFilesByEdaId(IEnumerable<int> edaIds)
        {
            var documents = _repository.GetDocumentsWithFileFields(edaIds.ToArray(), _fieldManager.GetDocFilesFieldCollection, false);

            // Rows with the same EdaId are collapsed to the first one seen, so each EDA id is
            // reported once. Documents with no EdaId all share the null key and also collapse to
            // one entry, reported with Id 0.
            return documents.IsNullOrEmpty()
                ? new List<DocumentFiles>()
                : documents.Select(ixvaroDoc => ixvaroDoc).Distinct(new IxvaroDocumentComparer()).Select(d => new DocumentFiles
                    {
                        Id = d.EdaId.GetValueOrDefault(),
                        IndexedFile = d.Files.IndexFile.Path,
                        IndexPath = d.IndexPath != null && d.IndexPath.Length > 0 ? _filePathHelper.GetndexRootDirectory.CombinePathSafe(d.IndexPath) : string.Empty,
                        Files = d.Files.DocumentFiles
                    }).ToList();
        }

        /// <summary>
        /// Gets the maximum doc order
        /// </summary>
        /// <returns>The maximum doc order</returns>
        public int GetMaxDocOrder()
        {
            return _repository.GetMaxDocOrder();
        }

        /// <summary>
        /// Updates the EdaDupeId of all documents to the IxvaroDupId
        /// if duplicate documents are not loaded.
        /// </summary>
        public void UpdateEdaDupeId()
        {
            _repository.UpdateEdaDupeId();
        }

        #region Methods (Private)

        private static void ValidateBatchInputs(int batchSize, int lastDocOrder)
        {
            // Shared by the paged readers: the page size must be positive and the resume DocOrder
            // is never negative, so 0 is the lowest start point.
            if (batchSize <= 0)
            {
                throw new ArgumentOutOfRangeException("batchSize", "Batch size must be greater than zero.");
            }

            if (lastDocOrder < 0)
            {
                throw new ArgumentOutOfRangeException("lastDocOrder", "Last DocOrder cannot be negative.");
            }
        }

        #endregion Methods (Private)
    }
}
