/*
 * Declares the contract for working with Ixvaro cases and exports. IIxvaroApi reads case data
 * (status, fields, tags, virtual folders), selects documents and starts exports.
 * IIxvaroExportRepository stores, updates and removes export records, keyed by case id and export
 * id. The two delegates pass an export count to progress and completion callbacks, and ExportState
 * lists the states an export can be in.
 */
using System.Collections.Generic;
using System.Xml.XPath;
using DiscoveryPortal.Common;
using DiscoveryPortal.Ixvaro;
using DiscoveryPortal.Ixvaro.Document;
using DiscoveryPortal.Ixvaro.Fields;
using IXVARO.IxvaroInterop.Document;

namespace DiscoveryPortal.Ixvaro
{
	/// <summary>
	/// Both delegates have the same signature, so one handler method can be attached to either.
	/// </summary>
	public delegate void ExportCompleteDelegate(int newExportCount);

	public delegate void ExportProgressDelegate(int newExportCount);

	public enum ExportState
	{
		Pending,
		InProgress,
		Complete,
		ExceptionOccurred,
		Deleted
	}

	public interface IIxvaroApi
	{
		string AppendIniFile(string caseConfigurationPath);

		IReadOnlyCollection<IxvaroCase> GetCases(IxvaroConfiguration configuration);

		IxvaroCaseStatus GetCaseStatus(string caseConfigurationPath);

		IxvaroExport GetExport(IxvaroCaseId ixvaroCaseId, IxvaroExportId ixvaroExportId);

		/// <summary>
		/// tagName defaults to an empty string rather than null.
		/// </summary>
		FileCounts GetFileCounts(IxvaroExportDefinition definition, string caseConfigurationPath, string tagName = "");

		IxvaroCase GetIxvaroCase(string caseConfigurationPath);

		/// <summary>
		/// This overload also hands back the case configuration through an out parameter.
		/// </summary>
		IxvaroCase GetIxvaroCase(string caseConfigurationPath, out IxvaroCaseConfiguration ixvaroCaseConfiguration);

		IReadOnlyCollection<IxvaroField> GetFields(string caseConfigurationPath);

		IReadOnlyCollection<IxvaroVersion> GetSupportedVersions();

		IReadOnlyCollection<IxvaroTag> GetTags(string caseConfigurationPath);

		IReadOnlyCollection<IxvaroVirtualFolder> GetVirtualFolderChildren(string caseConfigurationPath, IxvaroVirtualFolderId parentFolderId);

		IxvaroVirtualFolder GetVirtualRootFolder(string caseConfigurationPath);

		/// <summary>
		/// The selected documents are passed in as a concrete List that the caller builds, for
		/// example from GetSelectedDocuments.
		/// </summary>
		IxvaroExport StartNewExport(
			IxvaroExportDefinition definition,
			IxvaroExportId exportId,
			string caseConfigurationPath,
			List<ConcreteIxvaroDocument> selectedDocuments);

		List<ConcreteIxvaroDocument> GetSelectedDocuments(string caseConfigurationPath, string tagName);

		/// <summary>
		/// lastPath and lastDocOrder are passed by ref, so the call may change the caller's
		/// variables; read them back afterwards. includeFamily defaults to true.
		/// </summary>
		List<ConcreteIxvaroDocument> GetSelectedDocumentsBatch(
			string caseConfigurationPath,
			string tagName,
			int batchSize,
			ref string lastPath,
			ref int lastDocOrder,
			bool includeFamily = true);

		IxvaroTestResult Test(IxvaroConfiguration configuration);
	}

	public interface IIxvaroExportRepository
	{
		IReadOnlyCollection<IxvaroExport> GetAllExportDefinitions(IxvaroCaseId ixvaroCaseId);

		IxvaroExport GetExportDefinition(IxvaroCaseId ixvaroCaseId, IxvaroExportId ixvaroExportId);

		void RemoveExport(IxvaroCaseId ixvaroCaseId, IxvaroExportId ixvaroExportId);

		/// <summary>
		/// The parameter named ixvaroExportId is a whole IxvaroExport, not an id; the same holds for
		/// UpdateExport.
		/// </summary>
		void StoreExport(IxvaroCaseId ixvaroCaseId, IxvaroExport ixvaroExportId);

		/// <summary>
		/// Returns a IxvaroExport, so callers should use the returned instance rather than the
		/// argument they passed in.
		/// </summary>
		IxvaroExport UpdateExport(IxvaroCaseId ixvaroCaseId, IxvaroExport ixvaroExportId);
	}
}
