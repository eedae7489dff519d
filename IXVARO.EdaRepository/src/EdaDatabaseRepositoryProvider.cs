/*
 * Hands out case and management repositories. The management executor is built from the connector
 * given here and shared by each management repository returned, while each GetCaseRepository call
 * builds a new EdaCaseRepository over its own case connector.
 */
using VELMELIA.GenUtils.Sql;

using IXVARO.EdaData;
using IXVARO.EdaRepository.CaseRepos.Operations;
using IXVARO.EdaRepository.Management;

namespace IXVARO.EdaRepository {
    public sealed class EdaDatabaseRepositoryProvider : IEdaDatabaseRepositoryProvider, IEdaRepositoryProvider {
        readonly QueryExecutor Qex;

        public EdaDatabaseRepositoryProvider(DbConnector dbConnector) {
            Qex = QueryStart.WithDatabase(dbConnector);
        }

        public static IEdaSharedPropertiesRepository GetEdaSharedProperties(QueryExecutor qex) => new EdaSharedPropertiesRepository(qex);

        public IEdaCaseRepository GetCaseRepository(DbConnector caseDbConnector, int commandTimeout = -1, int longCommandTimeout = -1)
            => new EdaCaseRepository(caseDbConnector, commandTimeout, longCommandTimeout);

        public IEdaManagementRepository GetManagementRepository() => new EdaManagementRepository(Qex);
    }
}
