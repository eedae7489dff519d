/*
 * Creates the case object, combining the caller's environment, connection, home path and case
 * repository with a new model factory and repository factory built here.
 */
using VELMELIA.GenUtils.Sql;
using IXVARO.Eda.Repositories;
using IXVARO.EdaRepository;

namespace IXVARO.Eda.Models
{
    public class EdaCaseFactory : IEdaCaseFactory
    {
        public IEdaCase CreateEdaCase(IEdaEnvironment edaEnvironment, DbConnector caseConnector, string caseHome, IEdaCaseRepository caseRepository)
        {
            return new EdaCaseImpl(edaEnvironment, caseConnector, caseHome, caseRepository, new CaseModelsFactory(), new EdaCaseRepositoryFactory(new CaseRepositoryFactory()));
        }
    }
}
