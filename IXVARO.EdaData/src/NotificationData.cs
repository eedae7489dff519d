/*
 * Document and error counts for an activity; DocTypeLabel defaults to "documents".
 */
namespace IXVARO.EdaData;

public sealed class NotificationData
{
    public Activities Activity { get; set; }

    public int DocCount { get; set; }

    public int ErrorCount { get; set; }

    public string DocTypeLabel { get; set; } = "documents";
}
