/*
 * Explore connection root that lazily creates one CaseManager bound to its environment, with
 * itself as the initializer. Its two case-creation hooks do nothing, so Explore cases get no extra
 * export and no directory changes.
 */
using EdaIntegrationContract;
using EdaIntegrationContract.Case;
using Ixvaro.EdaIntegration.Case;
using IXVARO.Eda.Models.Management;

namespace Ixvaro.EdaIntegration
{
    internal class ExploreRoot : IExploreIntegration, IProcessingTypeCaseInitializer
    {
        private CaseManager _caseManager;
        private ApiEnvironment _environment;

        public ExploreRoot(ApiEnvironment environment)
        {
            _environment = environment;
        }

        public ICaseManager Cases => _caseManager ?? (_caseManager = new CaseManager(_environment, this));

        public void ApplyPostCreationChanges(Case.Case apiCase, CaseCreateOptions options)
        {
            // no-op
        }

        public void PrepareForCaseCreation(CaseCreateOptions caseCreateOptions)
        {
        }
    }
}
