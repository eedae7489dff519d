/*
 * Holds one queue entry linking an imaging item and its session, with agent, attempt count, lock
 * flag, password and error message.
 */
namespace ImagingData;

public class ImagingQueueItem
{
    public string AgentUid { get; init; }

    public int Attempts { get; set; }

    public string ErrorMessage { get; set; }

    public int Id { get; init; }

    public int ImagingItemId { get; init; }

    public int ImagingSessionId { get; init; }

    public bool Locked { get; init; }

    public string Password { get; init; }
}
