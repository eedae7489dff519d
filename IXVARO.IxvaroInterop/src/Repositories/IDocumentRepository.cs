using System;
using System.Collections.Generic;
using IXVARO.IxvaroInterop.Document;
using IXVARO.IxvaroInterop.Fields;

namespace IXVARO.IxvaroInterop.Repositories
{
	/// <summary>
	/// Interface for direct queries into tblDoc
	/// </summary>
	public interface IDocumentRepository
	{
		void AttachDocument(int parentId, int childId);

		IEnumerable<int> GetAllDocumentIds();

		/// <summary>
		/// When includeFamily is true, related family documents are included in the result as well
		/// as the direct matches.
		/// </summary>
		IEnumerable<int> GetDocIdsWithTag(string tagName, bool tagValue = true, bool includeFamily = true);

		/// <summary>
		/// Paging is keyset-based: lastPath and lastDocOrder mark where the previous batch ended.
		/// </summary>
		IEnumerable<int> GetDocBatchIds(int batchSize, string lastPath, int lastDocOrder, bool includeFamily = true);

		/// <summary>
		/// Works like GetDocBatchIds but returns only documents whose tag tagName has the value
		/// tagValue.
		/// </summary>
		IEnumerable<int> GetDocBatchIdsWithTag(int batchSize, string lastPath, int lastDocOrder, string tagName, bool tagValue = true, bool includeFamily = true);

		IEnumerable<int> GetDocIdsByList(IEnumerable<int> docIdList, bool includeFamily = true);

		DocumentCounts GetDocumentCounts(string tagName = null, bool tagValue = true, bool includeFamily = true);

		IList<FolderDocumentCount> GetFolderDocumentCounts();

		IList<ConcreteIxvaroDocument> GetDocuments(int[] batch, Func<FieldCollection> getFieldCollection);

		/// <summary>
		/// isIxvaroIds says whether the ids in batch are IXVARO document ids or ids from another system.
		/// </summary>
		IList<ConcreteIxvaroDocument> GetDocumentsWithFileFields(int[] batch, Func<FieldCollection> getFieldCollection, bool isIxvaroIds);

		FilePathInformation GetNativeFilePathInfoForDocument(int docId);

		int GetDocumentId(int edaDocumentId);

		int GetDocumentId(Guid docGuid);

		int InsertDocument(IxvaroDocument doc);

		void UpdateDocOrderForDocumentsInSession(int sessionId);

		void UpdateDocument(ConcreteIxvaroDocument doc, bool updatePages = true);

		void UpdateIxvaroParentDupFamily(int ixvaroParentDupId);

		/// <summary>
		/// Maps EDA document ids to IXVARO ids, using edaDelDocMap for documents that were deleted.
		/// </summary>
		IDictionary<int, int> GetEdaIdLookup(IEnumerable<int> edaIds, string edaCaseGuid, IDictionary<int, int> edaDelDocMap);

		void DeleteExtendedProperties(ConcreteIxvaroDocument doc);

		void UpdateError(int ixvaroId, string errorMessage);

		int GetMaxDocOrder();

		void UpdateEdaDupeId();
	}
}
