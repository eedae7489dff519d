using EdaIntegrationContract.Filters;
using Ixvaro.EdaIntegration.Case;
using IXVARO.Eda.Models;

namespace Ixvaro.EdaIntegration.Filters
{
    public class FileTypeFilterManager : IFileTypeFilterManager
    {
        public IFileTypeFilterProperties Properties { get; }

        private readonly IEdaCase EdaCase;

        internal FileTypeFilterManager(IEdaCase edaCase)
        {
            EdaCase = edaCase;
            // Properties is a snapshot taken here; UpdateProperties writes it back.
            Properties = new FileTypeFilterProperties(EdaCase);
        }

        public bool IsFileTypeManagementConfigured()
        {
            // Reports the environment's shared configuration rather than a setting of this case.
            return EdaCase.EdaEnvironment.SharedProperties.IsSqlFileTypeManagementConfigured();
        }

        /// <summary>
        /// Cast is valid because the constructor always assigns a FileTypeFilterProperties.
        /// </summary>
        public void UpdateProperties()
        {
            ((FileTypeFilterProperties)Properties).CopyTo(EdaCase.Properties);
        }
    }

    public class FileTypeFilterProperties : CasePropertiesGroup, IFileTypeFilterProperties
    {
        private readonly IEdaCase EdaCase;

        internal FileTypeFilterProperties(IEdaCase edaCase)
        {
            EdaCase = edaCase;

            var eda = EdaCase.Properties;
            FileTypeFilteringEnabled = eda.FileTypeFilteringEnabled;
            IncludeUnspecifiedFileTypes = eda.IncludeUnspecifiedFileTypes;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [file type filtering enabled].
        /// </summary>
        /// <value><c>true</c> if [file type filtering enabled]; otherwise, <c>false</c>.</value>
        public bool FileTypeFilteringEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [include unspecified file types].
        /// </summary>
        /// <value><c>true</c> if [include unspecified file types]; otherwise, <c>false</c>.</value>
        public bool IncludeUnspecifiedFileTypes { get; set; }

        /// <summary>
        /// Both flags are always written, whatever their values, unlike the deduplication and NIST
        /// groups.
        /// </summary>
        internal override void CopyTo(IXVARO.Eda.CaseProperties caseProperties)
        {
            caseProperties.FileTypeFilteringEnabled = FileTypeFilteringEnabled;
            caseProperties.IncludeUnspecifiedFileTypes = IncludeUnspecifiedFileTypes;
        }
    }
}
