/*
 * Wraps one IxvaroInterop.IxvaroCase held in a readonly field, and each public member forwards to
 * one part of that case: EdSessions, Documents, Fields, Custodians, EdFolders, Volumes,
 * FileTypeManager, EdSources or Properties. Most members pass their arguments straight through and
 * return the result unchanged. The three field methods add a look-then-create loop so repeated
 * calls do not re-create existing fields. CreateSource maps the export-side source type to the
 * case's EdSourceType and derives a short descriptor from the path before delegating. The wrapped
 * case is the only state, so all interface views of one instance act on the same case.
 */
using System.Collections.Generic;
using IXVARO.IxvaroInterop;
using IXVARO.Eda.Processes.Export.IxvaroDirect.Interop;
using IXVARO.FileIdentification;
using IXVARO.IxvaroInterop.Custodians;
using IXVARO.IxvaroInterop.Document;
using IXVARO.IxvaroInterop.EdFolders;
using IXVARO.IxvaroInterop.EdSessions;
using IXVARO.IxvaroInterop.EdSources;
using IXVARO.IxvaroInterop.Fields;
using IXVARO.IxvaroInterop.Volume;
using System.IO;
using System.Linq;

namespace IXVARO.Eda.Processes.Export.IxvaroDirect.Interop
{
    /// <summary>
    /// Thin adapter exposing one IxvaroCase through many narrow interfaces so each consumer depends
    /// only on what it uses.
    /// </summary>
    internal class IxvaroCaseImpl : 
        IIxvaroCase, 
        IIxvaroCaseVolumeManager, 
        IIxvaroCaseCustodianManager,
        IIxvaroCaseEdFolderManager, 
        IIxvaroCaseRelationshipManager, 
        IIxvaroCaseSourceAppManager,
        IIxvaroCasePathGenerator, 
        IIxvaroCaseDocumentManager, 
        IIxvaroCaseSessionManager, 
        IIxvaroCaseFieldManager, 
        IIxvaroCaseDirectory, 
        IIxvaroCaseTagManager, 
        IIxvaroCaseSourceManager, 
        IIxvaroDocumentManagerIxvaroCase,
        IIxvaroCasePropsManager
    {
        private readonly IxvaroInterop.IxvaroCase _ixvaroCase;

        /// <summary>
        /// The case is stored as given and every member below dereferences it, so a null case only
        /// fails when a member is first called.
        /// </summary>
        public IxvaroCaseImpl(IxvaroInterop.IxvaroCase ixvaroCase)
        {
            _ixvaroCase = ixvaroCase;
        }

        public string HomeDirectory => _ixvaroCase.HomeDirectory;

        /// <summary>
        /// Like HomeDirectory, this reads the wrapped case's value on each access rather than
        /// caching it.
        /// </summary>
        public string ImageDirectory => _ixvaroCase.ImageDirectory;
        #region IIxvaroCaseSessionManager
        public EdSession CreateSession(string sessionName, string directory, string edaCaseName, string edaCaseGuid, string creator, string workstation)
        {
            return _ixvaroCase.EdSessions.Create(sessionName, directory, edaCaseName, edaCaseGuid, creator, workstation);
        }

        public EdSession GetSession(string sessionName, string edaCaseGuid)
        {
            return _ixvaroCase.EdSessions.Get(sessionName, edaCaseGuid);
        }

        public EdSession GetSession(int sessionId)
        {
            return _ixvaroCase.EdSessions.Get(sessionId);
        }

        public EdSession UpdateSession(EdSession session)
        {
            return _ixvaroCase.EdSessions.Update(session);
        }

        public EdSession CompleteSession(EdSession session)
        {
            return _ixvaroCase.EdSessions.Complete(session);
        }

        public void UpdateDocOrderForDocumentsInSession(EdSession session)
        {
            // Only the session's Id is passed on, so a null session throws NullReferenceException
            // here before the case is reached.
            _ixvaroCase.Documents.UpdateDocOrderForDocumentsInSession(session.Id);
        }
        public int GetMaxDocOrder()
        {
            return _ixvaroCase.Documents.GetMaxDocOrder();
        }

        #endregion IIxvaroCaseSessionManager

        #region IIxvaroCaseFieldManager

        /// <summary>
        /// Each requested name is looked up afresh in Fields with string ==, which is ordinal and
        /// case-sensitive, unlike the tag lookup below; a name already present is skipped and
        /// nothing is updated or removed.
        /// </summary>
        public void EnsureExtendedFieldsExist(IEnumerable<string> extendedFields, string category = "")
        {
            foreach (var fieldName in extendedFields)
            {
                var field = _ixvaroCase.Fields.FirstOrDefault(x => x.Name == fieldName);

                if(field == null)
                {
                    // Extended fields are Text fields created with true as the fourth
                    // FieldDefinition argument; EnsureCustomFieldsExist differs only in passing
                    // false there.
                    _ixvaroCase.Fields.Create(new FieldDefinition(fieldName, FieldType.Text, 0, true, category, ""));
                }
            }
        }

        public void EnsureCustomFieldsExist(IEnumerable<string> customFields, string category = "")
        {
            foreach (var fieldName in customFields)
            {
                var field = _ixvaroCase.Fields.FirstOrDefault(x => x.Name == fieldName);
                if (field == null)
                {
                    // Same Text definition as extended fields except the fourth argument is false;
                    // category defaults to "" when the caller passes none.
                    _ixvaroCase.Fields.Create(new FieldDefinition(fieldName, FieldType.Text, 0, false, category, ""));
                }
            }
        }

        public void EnsureTagFieldsExist(IEnumerable<string> tagFields)
        {
            foreach (var tagName in tagFields)
            {
                // Tag names match existing fields ignoring case under the current culture, so an
                // existing "Privileged" field satisfies a request for "privileged" and no second
                // field is made.
                var field = _ixvaroCase.Fields.FirstOrDefault(x => string.Equals(x.Name, tagName, System.StringComparison.CurrentCultureIgnoreCase));
                if (field == null)
                {
                    // Tag fields are always created with FieldType.Tag and an empty category,
                    // whatever category other fields use.
                    _ixvaroCase.Fields.Create(new FieldDefinition(tagName, FieldType.Tag, 0, false, "", ""));
                }
            }
        }

        #endregion IIxvaroCaseFieldManager

        #region IIxvaroCaseCustodianManager

        public IEnumerable<Custodian> GetAllCustodians()
        {
            return _ixvaroCase.Custodians.GetAllCustodians();
        }

        public void CreateCustodian(string custodianName)
        {
            // Custodians are created from the name alone, with an empty second argument.
            _ixvaroCase.Custodians.Create(custodianName, "");
        }

        #endregion IIxvaroCaseCustodianManager

        #region IIxvaroCaseEdFolderManager

        public IEnumerable<EdFolder> GetAllEdFolders()
        {
            return _ixvaroCase.EdFolders.GetAll();
        }

        public EdFolder CreateEdFolder(string folderName)
        {
            return _ixvaroCase.EdFolders.Create(folderName);
        }

        #endregion IIxvaroCaseEdFolderManager

        #region IIxvaroCaseVolumeManager

        public IEnumerable<IxvaroInterop.Volume.Volume> GetAllVolumes()
        {
            return _ixvaroCase.Volumes.GetAllVolumes();
        }

        public void CreateVolume(string path)
        {
            // The path is passed in its original casing; IxvaroVolumeManager lower-cases it only
            // for its own cache.
            _ixvaroCase.Volumes.Create(path);
        }

        #endregion IIxvaroCaseVolumeManager
        
        #region IIxvaroCaseRelationshipManager
        public void AttachDocument(int parentId, int childId)
        {
            _ixvaroCase.Documents.AttachDocument(parentId, childId);
        }

        #endregion IIxvaroCaseRelationshipManager

        #region IIxvaroCaseSourceAppManager

        public bool CanGetSourceApp()
        {
            // Reports whether the file type manager is working, so callers can test this before
            // calling GetSourceApp.
            return _ixvaroCase.FileTypeManager.IsWorking;
        }

        public string GetSourceApp(int fileTypeId)
        {
            return _ixvaroCase.FileTypeManager.GetSourceAppForType(fileTypeId);
        }

        #endregion IIxvaroCaseSourceAppManager

        #region IIxvaroCaseDocumentManager

        public string GetNativeFilePathForDocument(ConcreteIxvaroDocument ixvaroDocument)
        {
            return _ixvaroCase.Documents.GetNativeFilePathForDocument(ixvaroDocument);
        }

        public ConcreteIxvaroDocument GetDocument(int ixvaroId)
        {
            return _ixvaroCase.Documents.GetDocument(ixvaroId);
        }

        public ConcreteIxvaroDocument GetDocumentByEdaId(int edaDocumentId)
        {
            return _ixvaroCase.Documents.GetDocumentByEdaId(edaDocumentId);
        }

        public void ResetExtendedProperties(ConcreteIxvaroDocument ixvaroDocument)
        {
            _ixvaroCase.Documents.ResetExtendedProperties(ixvaroDocument);
        }

        /// <summary>
        /// Passes the EDA ids, case guid and the mapping dictionary through unchanged, and returns
        /// nothing to the caller.
        /// </summary>
        public void UpdateEdaIdLookup(IEnumerable<int> edaIds, string edaCaseGuid, IDictionary<int, int> edaDelDocMap)
        {
            _ixvaroCase.Documents.UpdateEdaIdLookup(edaIds, edaCaseGuid, edaDelDocMap);
        }

        public void AddEdaIdLookup(int edaId, int ixvaroId)
        {
            _ixvaroCase.Documents.AddEdaIdLookup(edaId, ixvaroId);
        }

        public bool DocumentExists(int edaDocumentId)
        {
            return _ixvaroCase.Documents.DocumentExists(edaDocumentId);
        }

        public int GetIxvaroId(int edaDocumentId)
        {
            return _ixvaroCase.Documents.GetIxvaroId(edaDocumentId);
        }

        public IxvaroDocument NewDocument(string recordPath)
        {
            return _ixvaroCase.Documents.NewDocument(recordPath);
        }

        public ConcreteIxvaroDocument Create(IxvaroDocument document)
        {
            return _ixvaroCase.Documents.Create(document);
        }

        /// <summary>
        /// updatePages defaults to true, so callers that omit it ask the case to update pages as
        /// well.
        /// </summary>
        public void Update(ConcreteIxvaroDocument ixvaroDocument, bool updatePages=true)
        {
            _ixvaroCase.Documents.Update(ixvaroDocument, updatePages);
        }

        public void UpdateIxvaroParentDupFamily(int ixvaroParentDupId)
        {
            _ixvaroCase.Documents.UpdateIxvaroParentDupFamily(ixvaroParentDupId);
        }

        public void UpdateError(int ixvaroId, string errorMessage)
        {
            _ixvaroCase.Documents.UpdateError(ixvaroId, errorMessage);
        }

        #endregion IIxvaroCaseDocumentManager

        #region IIxvaroCaseSourceManager

        public EdSource CreateSource(EdSession edSession, string path, string filename, IxvaroSourceType sourceType)
        {
            var edSourceType = GetSourceType(sourceType);
            // The descriptor is the last non-empty segment of the path; with a backslash separator
            // "C:\Data\Mail\" splits to "C:", "Data", "Mail" and yields "Mail". A path with no
            // such segment, such as "" or only separators, makes Last() throw
            // InvalidOperationException, and a null path throws before the split.
            var pathDescriptor = path.Split(new[] { System.IO.Path.DirectorySeparatorChar }, System.StringSplitOptions.RemoveEmptyEntries).Last();
            // Find-or-create; an existing source may surface as DuplicateNameException, which
            // IxvaroSessionSourceManager handles by reloading.
            return _ixvaroCase.EdSources.FindOrCreate(edSession, edSourceType, pathDescriptor, path, filename);
        }

        /// <summary>
        /// Pure enum translation with no case access, so it runs before anything is sent to
        /// EdSources.
        /// </summary>
        private EdSourceType GetSourceType(IxvaroSourceType ixvaroSourceType)
        {
            switch (ixvaroSourceType)
            {
                case IxvaroSourceType.EdocFolder:
                    return EdSourceType.EdocFolder;
                case IxvaroSourceType.OutlookMailStore:
                    return EdSourceType.OutlookMailStore;
                case IxvaroSourceType.LotusMailstore:
                    return EdSourceType.LotusMailStore;
                case IxvaroSourceType.FileCollection:
                    return EdSourceType.FileCollection;
                default:
                    // Every IxvaroSourceType must be mapped here; an unmapped value throws rather
                    // than creating a source of the wrong type.
                    throw new System.ArgumentOutOfRangeException(nameof(ixvaroSourceType), ixvaroSourceType, null);
            }
        }

        public IEnumerable<EdSource> GetSourcesForSession(EdSession session)
        {
            return _ixvaroCase.EdSources.GetSessionSources(session);
        }

        public EdSource GetSource(int id)
        {
            return _ixvaroCase.EdSources.Get(id);
        }

        /// <summary>
        /// The property members read and write the wrapped case's Properties by name;
        /// UpsertProperty writes the value whether or not the name already exists.
        /// </summary>
        public bool ContainsProperty(string name)
        {
            return _ixvaroCase.Properties.Contains(name);
        }

        public string GetPropertyValue(string name)
        {
            return _ixvaroCase.Properties.GetValue(name);
        }

        public void UpsertProperty(string name, string value)
        {
            _ixvaroCase.Properties.Upsert(name, value);
        }

        public void UpdateEdaDupeId()
        {
            // Takes no arguments and acts on the whole case's documents at once, not on one
            // document or session.
            _ixvaroCase.Documents.UpdateEdaDupeId();
        }

        #endregion IIxvaroCaseSourceManager
    }
}
