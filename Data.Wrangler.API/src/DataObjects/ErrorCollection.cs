/*
 * Collects ErrorData records in the order they are added and renders them as CSV text, one row per
 * error under an optional header. The counts, the CSV output and GetErrors all read the same
 * private list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;

namespace Data.Wrangler.API.DataObjects
{
    [ExcludeFromCodeCoverage]
    public class ErrorCollection
    {
        /// <summary>
        /// Eight columns, matching the eight fields written per row; "Exception" receives the
        /// exception message and "Error Details" the stack trace.
        /// </summary>
        private const string ErrorCsvHeader = "Error Date/Time,Description,Exception,Error Details,Input File,Folder Path,Message Subject,Output File";

        private readonly List<ErrorData> _errors = new List<ErrorData>();

        public bool AnyErrors => _errors.Any();

        public int ErrorCount => _errors.Count;

        public void AddError(ErrorData errorData)
        {
            _errors.Add(errorData);
        }

        /// <summary>
        /// Returns an empty string, with no header line, when nothing was recorded; passing false
        /// for includeHeader lets a caller append rows beneath a header it has already written.
        /// </summary>
        public string GetErrorCsv(bool includeHeader = true)
        {
            if (!AnyErrors)
                return string.Empty;

            var csv = new StringBuilder();

            if (includeHeader)
                csv.AppendLine(ErrorCsvHeader);

            // Every field except the timestamp is wrapped in double quotes. Each ErrorData must
            // carry a non-null Exception, because its Message and StackTrace are read for every
            // row.
            foreach (var error in _errors)
                csv.AppendLine($"{error.Timestamp},\"{error.Description}\",\"{error.Exception.Message}\"," +
                    $"\"{error.Exception.StackTrace}\",\"{error.InputFile}\",\"{error.FolderPath}\",\"{error.MessageSubject}\"," +
                    $"\"{error.OutputFile}\"");

            return csv.ToString();
        }

        /// <summary>
        /// Hands back the internal list itself, so anything added through the returned list also
        /// changes AnyErrors, ErrorCount and later CSV output.
        /// </summary>
        public IList<ErrorData> GetErrors()
        {
            return _errors;
        }
    }
}
