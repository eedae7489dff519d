using Serilog;

namespace CallaRo.Core.Logging
{
    /// <summary>
    /// A logger that discards every event.
    /// </summary>
    internal static class NullLogger
    {
        public static ILogger Instance { get; } = Serilog.Core.Logger.None;
    }
}
