namespace IXVARO.EdaData;

/// <summary>
/// Progress counters an agent process updates while it works (EdaAgent is the row behind it).
/// </summary>
public interface IAgentProgress
{
    long InputSize { get; set; }
    double Throughput { get; set; }
    long ContainerProcessed { get; set; }
    long ContainerPreviouslyProcessed { get; set; }
    int DocumentCounter { get; set; }

    string CalculateThroughput(TimeSpan elapsedTime);
    string FormatThroughput();
}
