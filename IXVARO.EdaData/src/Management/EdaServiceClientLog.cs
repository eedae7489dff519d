/*
 * One service log entry with two text renderings: ToConsoleString for multi-line console output
 * with optional detail, and ToString, which always appends Detail after a line break.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;

namespace IXVARO.EdaData.Management
{
    [DebuggerDisplay("{Id}")]
    public sealed class EdaServiceClientLog
    {
        public DateTime Created { get; init; }

        public string Detail { get; set; } = string.Empty;

        public string Event { get; set; }

        public int Id { get; init; }

        public string Message { get; set; } = string.Empty;

        public string ServiceUid { get; init; }

        public string Type { get; set; }

        public string ToConsoleString(bool withDetail = false)
        {
            // Uses a literal \n rather than Environment.NewLine, so line ends match on every
            // platform. Type is labelled Category and Event is labelled Type.
            var logEntryString = $"[Service Log] (Uid:{ServiceUid})" +
                $"\n-Category: {Type}" +
                $"\n-Type: {Event} " +
                $"\n-Message: {Message}";

            if (withDetail)
            {
                logEntryString += $"\n-Detail:{Detail}";
            }

            return logEntryString;
        }

        public override string ToString()
        {
            // Environment.NewLine here follows the platform, unlike the console form.
            return $"[Service Log ({ServiceUid})] Category: {Type} Type: {Event} Message: {Message} {Environment.NewLine} Details: {Detail}";
        }
    }
}
