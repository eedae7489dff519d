using VELMELIA.GenUtils.Configuration;
using VELMELIA.GenUtils.Sql;

namespace VELMELIA.WorkflowEngine.Common;

/// <summary>
/// Defines <see cref="IConfigurationSettingsContainer"/> for workflow engine
/// preferences from storage.
/// </summary>
public interface IWorkflowEngineSettings : IConfigurationSettingsContainer
{
    SqlAuthenticationMode AuthMode { get; set; }
    /// <summary>
    /// Derived from and written back to the other five properties.
    /// </summary>
    DbConnector Connector { get; set; }
    string Database { get; set; }
    string Login { get; set; }
    string Password { get; set; }
    string Server { get; set; }
}
