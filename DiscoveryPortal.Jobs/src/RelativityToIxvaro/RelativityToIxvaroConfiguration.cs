/*
 * Immutable settings for a job that copies the documents of a Relativity search into an IXVARO
 * case. The job hands the case fields to the IXVARO writer and the search, workspace, count and
 * batch fields to the Relativity reader. ToString renders every property on its own tab-indented
 * line for logging.
 */
using System.Text;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Jobs.Relativity;
using DiscoveryPortal.Ixvaro;

namespace DiscoveryPortal.Jobs.RelativityToIxvaro
{
    public sealed record RelativityToIxvaroConfiguration : JobConfiguration, IRelativitySourceJobConfiguration
    {
        public string CaseFullPath { get; init; }

        /// <summary>
        /// Passed to the IXVARO target as IsNewCase.
        /// </summary>
        public bool CreateNewCase { get; init; }

        public int DocumentCount { get; init; }

        public string FolderStructure { get; init; }

        /// <summary>
        /// The case name also serves as the identifier of the document error recorded when the job
        /// fails.
        /// </summary>
        public IxvaroCaseId IxvaroCaseId { get; init; }
        public string IxvaroCaseName { get; init; }

        /// <summary>
        /// Batch size controls the number of Relativity documents to buffer in memory for each data
        /// pipeline processing step in this job.
        /// </summary>
        public int RelativityDocumentBatchSize { get; init; } = 1000;

        public int RelativitySearchId { get; init; }

        public int RelativityWorkspaceId { get; init; }

        public string SearchUrl { get; init; }

        public string WorkspaceName { get; init; }

        /// <summary>
        /// Create new line separated config str
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine("RelativityToIxvaroConfiguration:");
            // String values are wrapped in single quotes, so null and empty both print as '' and
            // stray whitespace stays visible.
            sb.AppendLine("\tCaseFullPath: '" + CaseFullPath + "'");
            sb.AppendLine($"\tCreateNewCase: {CreateNewCase}");
            sb.AppendLine($"\tDocumentCount: {DocumentCount}");
            sb.AppendLine("\tFolderStructure: '" + FolderStructure + "'");
            // The identifier is rendered through its own ToString inside braces.
            sb.AppendLine("\tIxvaroCaseId: {" + IxvaroCaseId + "}");
            sb.AppendLine("\tIxvaroCaseName: '" + IxvaroCaseName + "'");
            sb.AppendLine($"\tRelativityDocumentBatchSize: {RelativityDocumentBatchSize}");
            sb.AppendLine($"\tRelativitySearchId: {RelativitySearchId}");
            sb.AppendLine($"\tRelativityWorkspaceId: {RelativityWorkspaceId}");
            sb.AppendLine("\tSearchUrl: '" + SearchUrl + "'");
            sb.AppendLine("\tWorkspaceName: '" + WorkspaceName + "'");
            return sb.ToString();
        }
    }
}
