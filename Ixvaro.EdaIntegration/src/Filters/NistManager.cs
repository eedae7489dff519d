/*
 * Reads whether NIST identification is enabled and the NIST filter's include flag when the manager
 * is built, and writes both back when UpdateProperties calls CopyTo. IsNistConfigured asks a
 * short-lived NistHashProvider built for the same case.
 */
using EdaIntegrationContract.Filters;
using Ixvaro.EdaIntegration.Case;
using IXVARO.Eda.Filters;
using IXVARO.Eda.Models;

namespace Ixvaro.EdaIntegration.Filters
{
    public class NistManager : INistManager
    {
        private readonly IEdaCase EdaCase;

        internal NistManager(IEdaCase edaCase)
        {
            EdaCase = edaCase;
            Properties = new NistProperties(EdaCase);
        }

        public INistProperties Properties { get; private set; }

        public bool IsNistConfigured()
        {
            // A new provider is created for each check and disposed once IsConfigured has been
            // read.
            using (var nistHashProvider = new NistHashProvider(EdaCase))
            {
                return nistHashProvider.IsConfigured;
            }
        }

        public void UpdateProperties()
        {
            ((NistProperties)Properties).CopyTo(EdaCase.Properties);
        }
    }

    public class NistProperties : CasePropertiesGroup, INistProperties
    {
        private readonly IXVARO.EdaData.Filtering.FilterDefinition _filterDefinition;
        private readonly IEdaCase EdaCase;

        internal NistProperties(IEdaCase edaCase)
        {
            EdaCase = edaCase;

            var eda = EdaCase.Properties;

            NistEnabled = eda.NistIdentificationEnabled;

            _filterDefinition = EdaCase.FiltersModel.Filters.NistFilter.GetFilterDefinition();
            // A NIST filter with no include flag set is treated as including items.
            IncludeItems = _filterDefinition.IncludeItems.GetValueOrDefault(true);
        }

        public bool IncludeItems { get; set; }

        public bool NistEnabled { get; set; }

        internal override void CopyTo(IXVARO.Eda.CaseProperties caseProperties)
        {
            caseProperties.NistIdentificationEnabled = NistEnabled;
            // With NIST disabled, only the enabled flag is written, and the NIST filter's include
            // setting is left unchanged.
            if (!NistEnabled)
                return;
            _filterDefinition.IncludeItems = IncludeItems;
            EdaCase.FiltersModel.SetIncludeItems(_filterDefinition);
        }
    }
}
