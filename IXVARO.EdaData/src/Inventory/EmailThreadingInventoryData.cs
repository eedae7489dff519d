/*
 * Init-only row holding sender, subject, sent and created dates and filename for one inventory id,
 * with an IsEmail flag.
 */
using System;
using System.Diagnostics;

namespace IXVARO.EdaData.Inventory
{
    [DebuggerDisplay("{Id} {DebuggerSubjectFilenameDisplay, nq}")]
    public sealed class EmailThreadingInventoryData
    {
        public DateTime? DocCreated { get; init; }

        public string Filename { get; init; }

        public string From { get; init; }

        public int Id { get; init; }

        public bool IsEmail { get; init; }

        public DateTime? Sent { get; init; }

        public string Subject { get; init; }

        /// <summary>
        /// The debugger label shows Subject when the row is an email and Filename otherwise.
        /// </summary>
        private string DebuggerSubjectFilenameDisplay => IsEmail ? Subject : Filename;
    }
}
