/*
 * Converts between related enums and text: export error text to its category, an activity to its
 * matching process, and a process to its exclusivity rule. Text that cannot be parsed falls back
 * to Unknown instead of throwing, while an activity with no process mapping raises an exception.
 */
namespace IXVARO.EdaData;

public static class EnumExtensions
{
    /// <summary>
    /// Parses case-insensitively; null, empty or unparsable text yields Unknown rather than an
    /// exception.
    /// </summary>
    public static ExportErrorCategory ToExportErrorCategory(this string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return ExportErrorCategory.Unknown;
        }

        if (!Enum.TryParse<ExportErrorCategory>(value, ignoreCase: true, out var result))
        {
            return ExportErrorCategory.Unknown;
        }

        return result;
    }

    /// <summary>
    /// Any activity not listed here throws, so an activity that runs as a process needs its own arm
    /// here.
    /// </summary>
    public static Processes ToProcess(this Activities activity) =>
        activity switch
        {
            Activities.Ocr                        => Processes.OCR,
            Activities.OcrByContainer             => Processes.OcrByContainer,
            Activities.FileExtraction32           => Processes.FileExtraction32,
            Activities.FileExtraction             => Processes.FileExtraction,
            Activities.EmailHashing               => Processes.EmailHashing,
            Activities.CommunicationHashing       => Processes.CommunicationHashing,
            Activities.LanguageIdentification     => Processes.LanguageIdentification,
            Activities.DocumentDelete             => Processes.DocumentDelete,
            Activities.PopulateIxvaroCase            => Processes.PopulateIxvaro,
            Activities.PopulateLANROZO                => Processes.PopulateLANROZO,
            Activities.EDLCompatibility           => Processes.EDLCompatibility,
            Activities.EDLCompatibilityByContainer => Processes.EDLCompatibilityByContainer,
            _                                     => throw new Exception($"Unable to convert activity to process - [{activity}]"),
        };

    /// <summary>
    /// Only the two by-container processes are restricted, one to a single agent and the other to a
    /// single machine; every other process returns None.
    /// </summary>
    public static ExclusiveTo ExclusiveType(this Processes process) =>
        process switch
        {
            Processes.OcrByContainer             => ExclusiveTo.OneAgent,
            Processes.EDLCompatibilityByContainer => ExclusiveTo.OneMachine,
            _                                    => ExclusiveTo.None,
        };
}
