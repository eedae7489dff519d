/*
 * Gives access to a case's import sets and import settings. Properties is a copy of the case
 * properties taken at construction, and edits to it reach the case only when UpdateProperties
 * copies them back. The import set manager is created on first use and then reused.
 */
using EdaIntegrationContract.Import;

using IXVARO.Eda.Models;

namespace Ixvaro.EdaIntegration.Import
{
    public class ImportManager : EdaIntegrationContract.Import.IImportManager
    {
        private readonly IEdaCase EdaCase;

        private ImportSetManager _importSetManager;

        internal ImportManager(IEdaCase edaCase)
        {
            EdaCase = edaCase;
            Properties = new ImportProperties(EdaCase.Properties);
        }

        public IImportSetManager ImportSets => _importSetManager ??= new ImportSetManager(EdaCase);

        public IImportProperties Properties { get; private set; }

        public void UpdateProperties()
        {
            ((ImportProperties)Properties).CopyTo(EdaCase.Properties);
        }
    }
}
