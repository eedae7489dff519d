/*
 * Named string value whose modification time defaults to the UTC time of construction.
 */
using System;
using System.Diagnostics;

namespace IXVARO.EdaData.Management
{
    [DebuggerDisplay("{Name, nq}, {ValueDisplay, nq}")]
    public sealed class EdaSharedProperty
    {
        public string Name { get; init; }

        public DateTime LastMod { get; init; } = DateTime.UtcNow;

        public string Value { get; init; } = string.Empty;

        /// <summary>
        /// The debugger shows at most 15 characters; a 20-character value shows its first 15.
        /// </summary>
        private string ValueDisplay => Value.Length > 15 ? Value.Substring(0, 15) : Value;
    }
}
