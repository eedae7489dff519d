namespace IXVARO.EdaData;

/// <summary>
/// Unknown is 0, so an unset category reads as Unknown.
/// </summary>
public enum ExportErrorCategory
{
    Unknown,
    CaseBackwardCompatibility,
    Conversion,
    Copy,
    ExportOperation,
    FileNotFound,
    GeneralWarning,
    MaxAttemptsExceeded,
    Process,
    SystemError,
}
