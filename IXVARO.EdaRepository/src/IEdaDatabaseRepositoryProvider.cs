/*
 * Declares a provider that builds a case repository from a case database connector and also
 * supplies the management repository.
 */
namespace IXVARO.EdaRepository;

using VELMELIA.GenUtils.Sql;

using IXVARO.EdaData;

public interface IEdaDatabaseRepositoryProvider : IEdaRepositoryProvider
{
    /// <summary>
    /// Both timeouts default to -1 when the caller omits them.
    /// </summary>
    IEdaCaseRepository GetCaseRepository(DbConnector caseDbConnector, int commandTimeout = -1, int longCommandTimeout = -1);

    IEdaManagementRepository GetManagementRepository();
}
