/*
 * Names the two kinds of database test that can be run.
 */
namespace DiscoveryPortal.Ixvaro
{
    public enum IxvaroDatabaseTestType
    {
        CaseListRetrieval,
        CaseDatabaseExists,
    }
}
