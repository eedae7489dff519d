/*
 * Bit flags choosing which configuration items are written to a repository. Each single item takes
 * one bit from 1 up to 256, and the grouped members OR them together, so All is 511.
 */
namespace VELMELIA.WorkflowEngine.Common;

/// <summary>
/// Flags for configuration items serialized to a repository.
/// </summary>
[Flags]
public enum RepositorySerializations : int
{
    BrokerInstanceInfo = 1,
    GeneralConfiguration = 1 << 1,
    ServerConfiguration = 1 << 2,
    TaskInstanceConstraints = 1 << 3,
    TaskServerConstraints = 1 << 4,
    TaskDefinitions = 1 << 5,
    WorkflowDefinitions = 1 << 6,
    WorkflowSteps = 1 << 7,
    BasePaths = 1 << 8,

    Definitions = BasePaths | TaskDefinitions | WorkflowDefinitions | WorkflowSteps,
    EnvironmentConfigurations = BrokerInstanceInfo | GeneralConfiguration | ServerConfiguration | TaskServerConstraints | TaskInstanceConstraints,
    /// <summary>
    /// BasePaths is already part of Definitions (480); EnvironmentConfigurations is 31.
    /// </summary>
    All = BasePaths | Definitions | EnvironmentConfigurations
}
