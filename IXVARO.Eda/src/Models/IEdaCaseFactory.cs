/*
 * Declares building an IEdaCase from an environment, a case connector, a home path and a case
 * repository.
 */
using VELMELIA.GenUtils.Sql;

namespace IXVARO.Eda.Models
{
    public interface IEdaCaseFactory
    {
        IEdaCase CreateEdaCase(IEdaEnvironment edaEnvironment, DbConnector caseConnector, string caseHome,
            IXVARO.EdaRepository.IEdaCaseRepository caseRepository);
    }
}
