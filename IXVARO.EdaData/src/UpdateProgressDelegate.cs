namespace IXVARO.EdaData;

/// <summary>
/// Callback a processor calls to report progress; same parameters as the processors' UpdateProcess.
/// </summary>
public delegate void UpdateProgressDelegate(bool ignoreInterval, bool checkMaxAgents, string fileName, long? fileSize, int? retryCount);
