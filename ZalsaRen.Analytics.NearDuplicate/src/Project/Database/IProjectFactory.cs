/*
 * Creates a project over a database and manages its schema: installing, upgrading and checking
 * whether it is installed.
 */
using IXVARO.Analytics.Common.Database;

namespace ZalsaRen.Analytics.NearDuplicate.Project.Database
{
    public interface IProjectFactory
    {
        IProject Create(IDatabase database);
        void InstallProject(IDatabase database);
        int UpgradeSchema(IDatabase database);
        bool SchemaIsInstalled(IDatabase database);
    }
}
