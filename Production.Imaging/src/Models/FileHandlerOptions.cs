/*
 * Groups the inputs of one file operation into a single object: source and target paths, time zone
 * id, candidate passwords, PowerPoint imaging type and cancel token. After construction, only the
 * target path, PowerPoint type, token and delete flag can change.
 */
using System.Collections.Generic;
using System.Threading;
using Production.Imaging.Common.Enums;

namespace Production.Imaging.Models
{
    internal class FileHandlerOptions
    {
        public FileHandlerOptions(
            string sourceFile,
            string targetFile,
            string timeZoneId,
            ICollection<string> passwords,
            PowerPointImagingTypes powerPointType,
            CancellationToken cancelToken)
        {
            // Delete-on-close is on by default, so a caller that must keep the file has to clear
            // this flag after construction.
            DeleteOnClose = true;
            SourceFile = sourceFile;
            TargetFile = targetFile;
            TimeZoneId = timeZoneId;
            Passwords = passwords;
            PowerPointImagingType = powerPointType;
            CancelToken = cancelToken;
        }

        public ICollection<string> Passwords { get; }
        public PowerPointImagingTypes PowerPointImagingType { get; set; }
        public string SourceFile { get; }

        public string TargetFile { get; internal set; }
        public string TimeZoneId { get; }
        internal CancellationToken CancelToken { get; set; }
        internal bool DeleteOnClose { get; set; }
    }
}
