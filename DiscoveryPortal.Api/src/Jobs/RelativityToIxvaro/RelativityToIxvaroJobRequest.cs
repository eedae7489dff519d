/*
 * Serves as the request body for both Relativity-to-IXVARO routes: one controller calls ToApi, the
 * other ToRelOneApi. Both methods build a new configuration from the same eight properties and
 * cast the Guid case id to the IxvaroCaseId type. As a result, the two job paths receive identical
 * values.
 */
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Jobs.RelativityOneToIxvaro;
using DiscoveryPortal.Jobs.RelativityToIxvaro;
using DiscoveryPortal.Ixvaro;
using System;

namespace DiscoveryPortal.Api.Jobs.RelativityToIxvaro
{
	public sealed record RelativityToIxvaroJobRequest
	{
		public string CaseFullPath { get; init; }

		/// <summary>
		/// Unlike the other properties, this one has a public setter, so it can still change after
		/// the record is created.
		/// </summary>
		public bool CreateNewCase { get; set; }

		public int DocumentCount { get; init; }

		public string FolderStructure { get; init; }

		public Guid IxvaroCaseId { get; init; }

		public string IxvaroCaseName { get; init; }

		public string SearchUrl { get; init; }

		public string WorkspaceName { get; init; }

		/// <summary>
		/// Maps onto the hosted-workspace job configuration; the Guid is cast to the IxvaroCaseId
		/// type. Keep this in step with ToRelOneApi, which copies the same fields.
		/// </summary>
		public RelativityToIxvaroConfiguration ToApi()
		{
			return new RelativityToIxvaroConfiguration
			{
				IxvaroCaseId = (IxvaroCaseId)IxvaroCaseId,
				IxvaroCaseName = IxvaroCaseName,
				CreateNewCase = CreateNewCase,
				CaseFullPath = CaseFullPath,
				FolderStructure = FolderStructure,
				SearchUrl = SearchUrl,
				WorkspaceName = WorkspaceName,
				DocumentCount = DocumentCount,
			};
		}
		/// <summary>
		/// Only the target type differs from ToApi. A field added to the request must be copied
		/// here as well, or RelativityOne jobs silently lose it.
		/// </summary>
		public RelativityOneToIxvaroConfiguration ToRelOneApi()
		{
			return new RelativityOneToIxvaroConfiguration
			{
				IxvaroCaseId = (IxvaroCaseId)IxvaroCaseId,
				IxvaroCaseName = IxvaroCaseName,
				CreateNewCase = CreateNewCase,
				CaseFullPath = CaseFullPath,
				FolderStructure = FolderStructure,
				SearchUrl = SearchUrl,
				WorkspaceName = WorkspaceName,
				DocumentCount = DocumentCount,
			};
		}
	}
}
