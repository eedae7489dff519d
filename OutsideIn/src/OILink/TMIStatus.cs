using OutsideIn.Common.Interface;

namespace OILink
{
    /// <summary>
    /// Result of waiting on the converter process; each timeout kind is kept apart so callers can
    /// react to each.
    /// </summary>
    public enum TMIStatus
    {
        OK, // No timeout occurred
        TimedOut, // General timeout occurred
        PulseTimedOut, // Pulse timeout occurred (i.e. OIProcess is not returning calls in time)
        QueueTimedOut, // No consumer appeared at MsgQ in time
    }
}
