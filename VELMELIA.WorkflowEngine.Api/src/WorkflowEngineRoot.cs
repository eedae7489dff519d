#region Using Directives

using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using VELMELIA.GenUtils.Util;
using VELMELIA.WorkflowEngine.Common;
using VELMELIA.WorkflowEngine.Repository;

#endregion

namespace VELMELIA.WorkflowEngine.Api
{
    /// <summary>
    /// Can be used to gain access to several components used in working with a workflow engine
    /// </summary>
    public sealed class WorkflowEngineRoot : IWorkflowEngineRoot
    {
        #region Public Methods

        /// <summary>
        /// Gets an instance of a workflow engine initializer.
        /// </summary>
        /// <returns>Gets the initializer.</returns>
        public IWorkflowEngineInitializer GetInitializer()
        {
            // Each call gives a new initializer that works on the real file system.
            return new WorkflowEngineInitializer(new FileImpl());
        }

        /// <summary>
        /// Gets the manager. The database settings are retrieved from the localworkflowenginesettings file.
        /// </summary>
        public IWorkflowEngineManager GetManager()
        {
            // This throws WorkflowRepositoryException if the local settings cannot be loaded. It
            // does not first check that the settings file exists.
            var connector = WorkflowEngineHelper.GetRepositoryDbConnector();
            return this.GetManager(connector);
        }

        /// <summary>
        /// Gets the manager using the supplied connector.
        /// </summary>
        public IWorkflowEngineManager GetManager(DbConnector dbConnector)
        {
            // Each call builds a new provider and factory, so managers made by separate calls
            // share no state.
            return new WorkflowEngineManager(WorkflowEngineHelper.GetRepositoryProvider(dbConnector), new DependencyFactory());
        }
        #endregion Public Methods
    }
}
