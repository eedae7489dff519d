/*
 * Describes a single recorded error: a description, the exception and optional input, folder,
 * message-subject and output context, with the time stamped at creation. ToString builds a
 * one-line, semicolon-separated summary that leaves out context fields that are empty.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace Data.Wrangler.API.DataObjects
{
    [ExcludeFromCodeCoverage]
    public class ErrorData
    {
        public ErrorData()
        {
            // Uses local time and is fixed when the object is constructed, not when the error is
            // reported or written.
            Timestamp = DateTime.Now;
        }

        public string Description { get; set; }

        public Exception Exception { get; set; }

        public string FolderPath { get; set; }

        public string InputFile { get; set; }

        public string MessageSubject { get; set; }

        public string OutputFile { get; set; }

        public DateTime Timestamp { get; }

        /// <inheritdoc />
        public override string ToString()
        {
            var sb = new StringBuilder();

            sb.Append($"Timestamp: {Timestamp}");
            sb.Append("; Description: " + Description);
            // Exception must be set before calling ToString; a null Exception throws at this line.
            sb.Append("; Exception: " + Exception.GetType().FullName + "; Message: " + Exception.Message);

            // The stack trace of an exception that was created but never thrown is null, so this
            // guard keeps the label out of the text in that case.
            if (!string.IsNullOrEmpty(Exception.StackTrace))
                sb.Append("; Stack Trace: " + Exception.StackTrace);

            // Each context field is appended only when it is non-null and non-empty, and is
            // wrapped in single quotes, e.g. "; InputFile: 'a.txt'".
            if (!string.IsNullOrEmpty(InputFile))
                sb.Append("; InputFile: '" + InputFile + "'");

            if (!string.IsNullOrEmpty(FolderPath))
                sb.Append("; FolderPath: '" + FolderPath + "'");

            if (!string.IsNullOrEmpty(MessageSubject))
                sb.Append("; MessageSubject: '" + MessageSubject + "'");

            if (!string.IsNullOrEmpty(OutputFile))
                sb.Append("; OutputFile: '" + OutputFile + "'");

            return sb.ToString();
        }
    }
}
