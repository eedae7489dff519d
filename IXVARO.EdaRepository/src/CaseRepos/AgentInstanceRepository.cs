/*
 * Inserts rows into the AgentInstances table through a query executor that is built once from the
 * given connector, and returns the identity of each new row.
 */
using VELMELIA.GenUtils.Sql;
using VELMELIA.GenUtils.Sql.SqlServer;

namespace IXVARO.EdaRepository.CaseRepos;

public sealed class AgentInstanceRepository
{
    public AgentInstanceRepository(DbConnector caseDbConnector)
    {
        var sqlCaseDatabase = new SqlDatabase(caseDbConnector);
        Qex = QueryStart.WithDatabase(sqlCaseDatabase);
    }

    public int AddAgentInstance(string agentUid, string agentType)
    {
        // OUTPUT INSERTED.Id makes the insert return the new row's Id as its scalar result, and
        // Creator is the operating-system user name of the running process.
        return Qex.ReturnsScalar<int>()
            .WithText(@"
INSERT INTO [dbo].[AgentInstances] 
([AgentUid], [AgentType], [Creator]) 
OUTPUT INSERTED.Id
VALUES (@agentUid, @agentType, @creator)
")
            .AddStringParameter("@agentUid", agentUid)
            .AddStringParameter("@agentType", agentType)
            .AddStringParameter("@creator", Environment.UserName)
            .Execute();
    }

    private readonly QueryExecutor Qex;
}
