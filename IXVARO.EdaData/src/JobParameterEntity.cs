/*
 * Mutable record of one job parameter's state, holding its input and output as serialized text
 * with the InputType and OutputType strings, timestamps, the owning job id and any error.
 */
using System.Diagnostics;

namespace IXVARO.EdaData;

[DebuggerDisplay("ID: {Id}, Activity: {Activity}")]
public sealed class JobParameterEntity
{
    public Activities Activity { get; set; }

    public string Agent { get; set; }
    public DateTime Created { get; set; }
    public string ErrorMessage { get; set; }
    public int Id { get; set; }
    public string InputType { get; set; }
    public int JobId { get; set; }
    public int JobParamId { get; set; }
    public int JobState { get; set; }
    public string OutputType { get; set; }
    public string SerializedInput { get; set; }
    public string SerializedOutput { get; set; }
    public DateTime Updated { get; set; }
}
