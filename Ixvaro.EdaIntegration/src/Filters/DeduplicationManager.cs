/*
 * Reads a case's deduplication settings and the duplicates filter's include flag into an editable
 * DeduplicationProperties snapshot, and writes them back on request. The snapshot is taken once,
 * when the manager is constructed. Callers change Properties and then call UpdateProperties, which
 * runs CopyTo against the case's properties and filters model. Changes made to the case after
 * construction are not picked up by the snapshot.
 */
using System;
using EdaIntegrationContract.Filters;
using IXVARO.Eda.Models;

namespace Ixvaro.EdaIntegration.Filters
{
    public class DeduplicationManager : IDeduplicationManager
    {
        private readonly IEdaCase EdaCase;

        internal DeduplicationManager(IEdaCase edaCase)
        {
            EdaCase = edaCase;

            // Properties is created only here and its setter is private, so the cast in
            // UpdateProperties always finds a DeduplicationProperties.
            Properties = new DeduplicationProperties(edaCase);
        }

        public IDeduplicationProperties Properties { get; private set; }

        public void UpdateProperties()
        {
            ((DeduplicationProperties)Properties).CopyTo(EdaCase.Properties);
        }
    }

    public class DeduplicationProperties : Ixvaro.EdaIntegration.Case.CasePropertiesGroup, IDeduplicationProperties
    {
        private readonly IEdaCase EdaCase;

        /// <summary>
        /// The duplicates filter definition fetched at construction is kept so that CopyTo can
        /// write IncludeDuplicates back onto the same definition object.
        /// </summary>
        private readonly IXVARO.EdaData.Filtering.FilterDefinition _filterDefinition;

        internal DeduplicationProperties(IEdaCase edaCase)
        {
            EdaCase = edaCase;

            var eda = EdaCase.Properties;

            DeduplicationEnabled = eda.DeduplicationEnabled;
            DuplicatePrioritizationEnabled = eda.DuplicatePrioritizationEnabled;

            _filterDefinition = EdaCase.FiltersModel.Filters.DuplicatesFilter.GetFilterDefinition();
            // A filter with no include flag set counts as including duplicates.
            IncludeDuplicates = _filterDefinition.IncludeItems.GetValueOrDefault(true);

            // Case method values map one to one onto contract values. Any other value throws, so
            // construction fails and no properties object is made.
            switch (eda.DeduplicationMethod)
            {
                case IXVARO.Eda.DeduplicationMethods.FileName:
                    DeduplicationMode = DeduplicationMethod.FileName;
                    break;

                case IXVARO.Eda.DeduplicationMethods.Hash:
                    DeduplicationMode = DeduplicationMethod.Hash;
                    break;

                case IXVARO.Eda.DeduplicationMethods.FileNameAndHash:
                    DeduplicationMode = DeduplicationMethod.FileNameAndHash;
                    break;

                case IXVARO.Eda.DeduplicationMethods.PathAndHash:
                    DeduplicationMode = DeduplicationMethod.PathAndHash;
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Enables or disables local hash checks (deduplication)
        /// </summary>
        public bool DeduplicationEnabled { get; set; }

        /// <summary>
        /// Gets or sets the local deduplication mode
        /// </summary>
        public DeduplicationMethod DeduplicationMode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [duplicate prioritization enabled].
        /// </summary>
        public bool DuplicatePrioritizationEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to include duplicates or not
        /// </summary>
        public bool IncludeDuplicates { get; set; }

        /// <summary>
        /// DeduplicationEnabled is always written. When it is false, the method returns early, so
        /// prioritization, method and the duplicates filter keep whatever the case already had.
        /// </summary>
        internal override void CopyTo(IXVARO.Eda.CaseProperties caseProperties)
        {
            caseProperties.DeduplicationEnabled = DeduplicationEnabled;
            if (!DeduplicationEnabled)
                return;

            caseProperties.DuplicatePrioritizationEnabled = DuplicatePrioritizationEnabled;

            // This is the reverse of the constructor's mapping. An unknown mode throws after
            // DeduplicationEnabled and DuplicatePrioritizationEnabled have already been set on
            // caseProperties, and before the filter is touched.
            switch (DeduplicationMode)
            {
                case DeduplicationMethod.FileName:
                    caseProperties.DeduplicationMethod = IXVARO.Eda.DeduplicationMethods.FileName;
                    break;

                case DeduplicationMethod.Hash:
                    caseProperties.DeduplicationMethod = IXVARO.Eda.DeduplicationMethods.Hash;
                    break;

                case DeduplicationMethod.FileNameAndHash:
                    caseProperties.DeduplicationMethod = IXVARO.Eda.DeduplicationMethods.FileNameAndHash;
                    break;

                case DeduplicationMethod.PathAndHash:
                    caseProperties.DeduplicationMethod = IXVARO.Eda.DeduplicationMethods.PathAndHash;
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            // The include flag goes into the retained definition, and SetIncludeItems then pushes
            // it to the filters model. This step only runs when deduplication is enabled.
            _filterDefinition.IncludeItems = IncludeDuplicates;
            EdaCase.FiltersModel.SetIncludeItems(_filterDefinition);
        }
    }
}
