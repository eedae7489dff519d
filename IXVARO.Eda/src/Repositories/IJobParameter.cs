using IXVARO.EdaData;
using System;

namespace IXVARO.Eda.Repositories
{
    /// <summary>
    /// Marked obsolete so every use raises a compiler warning.
    /// </summary>
    [Obsolete("Tar is obsolete")]
    public interface IJobParameter
    {
        IXVARO.EdaData.Activities Activity { get; set; }
        string Agent { get; set; }
        DateTime Created { get; set; }
        string ErrorMessage { get; set; }
        int Id { get; set; }
        /// <summary>
        /// Input and Output travel with their type names and serialized forms so they can be
        /// rebuilt from storage.
        /// </summary>
        object Input { get; set; }
        string InputType { get; set; }
        int JobId { get; set; }
        int JobParamId { get; set; }
        /// <summary>
        /// Kept as a raw int; JobState holds the values used for it.
        /// </summary>
        int JobState { get; set; }
        object Output { get; set; }
        string OutputType { get; set; }
        string SerializedInput { get; set; }
        string SerializedOutput { get; set; }
        DateTime Updated { get; set; }

        /// <summary>
        /// Control translating the job parameter instance that implements this interface over to the Entity framework data layer
        /// </summary>
        /// <returns>A JobParameterEntity instance ready to be persisted</returns>
        JobParameterEntity ToEntity();
    }
}
