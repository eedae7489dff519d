/*
 * Records one log message with the calling file, member and line, which the caller-info attributes
 * fill in, plus a conversion id. Equality compares those five values and ignores Count; the hash
 * uses only file, line and member, so equal messages hash alike.
 */
using System.IO;
using System;
using System.Runtime.CompilerServices;

namespace OILink
{
    [Serializable]
    public class OILogMessage
    {
        public string Filename { get; protected set; }
        public string FunctionName { get; protected set; }
        public int LineNumber { get; protected set; }
        public string ConversionId { get; protected set; }
        public string Message { get; protected set; }
        public int Count { get; set; }

        protected OILogMessage() { }

        public OILogMessage(string convId, string message, [CallerLineNumber] int lineNumber = 0, [CallerFilePath] string callingFilePath = "", [CallerMemberName] string caller = null)
        {
            // A null conversion id is stored as an empty string, so a message built here never
            // holds a null id.
            this.ConversionId = convId == null ? "" : convId;
            // Only the file name is kept, so a/b/Foo.cs becomes Foo.cs.
            this.Filename = Path.GetFileName(callingFilePath);

            this.FunctionName = caller;
            this.LineNumber = lineNumber;
            this.Message = message;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            var other = obj as OILogMessage;
            if (other == null)
            {
                return false;
            }
            return LineNumber.Equals(other.LineNumber) && FunctionName.Equals(other.FunctionName) && ConversionId.Equals(other.ConversionId)
                && Filename.Equals(other.Filename) && Message.Equals(other.Message);
        }

        public override int GetHashCode()
        {
            return string.Format("{0}_{1}_{2}", Filename, LineNumber, FunctionName).GetHashCode();
        }
    }
}
