/*
 * Lists the storage targets: Default, SqlServer or SqlCompact.
 */
namespace ZalsaRen.Analytics.NearDuplicate
{
    internal enum Target
    {
        Default,
        SqlServer,
        SqlCompact
    }
}
