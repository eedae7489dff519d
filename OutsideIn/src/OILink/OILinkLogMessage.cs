/*
 * Turns a log entry received as a LogMessageInfo for one conversion into an OILogMessage, copying
 * its fields into the inherited properties and keeping the log level in a private field that only
 * this assembly can read. Two messages are equal when all six fields match. The hash uses only the
 * file name, line number and function name.
 */
using System;


namespace OILink
{
    [Serializable]
    public class OILinkLogMessage : OILogMessage
    {
        private oilinkmessages.LogMessageInfo.Types.LogLevel _LogLevel;

        public OILinkLogMessage(string convId, 
            oilinkmessages.LogMessageInfo logMessageInfo)

        {
            // A null conversion id is stored as an empty string, so Equals can call
            // ConversionId.Equals without a null check.
            ConversionId = convId == null ? "" : convId;
            if(logMessageInfo.FileName != null)
            {
                // Only the last path component is kept, so "src/io/reader.c" becomes "reader.c";
                // when FileName is null, Filename is left unassigned.
                Filename = System.IO.Path.GetFileName(logMessageInfo.FileName);
            }
            FunctionName = logMessageInfo.FunctionName;
            LineNumber = logMessageInfo.LineNumber;
            Message = logMessageInfo.LogMessage;
            _LogLevel = logMessageInfo.MsgLogLevel;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            OILinkLogMessage rhs = obj as OILinkLogMessage;
            if (rhs == null)
                return false;

            return this.LineNumber.Equals(rhs.LineNumber) &&
                this.FunctionName.Equals(rhs.FunctionName) &&
                this.ConversionId.Equals(rhs.ConversionId) &&
                this._LogLevel.Equals(rhs._LogLevel) &&
                this.Filename.Equals(rhs.Filename) &&
                this.Message.Equals(rhs.Message);
        }

        public override int GetHashCode()
        {
            // The hash uses a subset of the fields that Equals compares, so equal messages always
            // get equal hashes.
            return String.Format("{0}_{1}_{2}", this.Filename, this.LineNumber, this.FunctionName).GetHashCode();
        }

        internal oilinkmessages.LogMessageInfo.Types.LogLevel GetMessageLevel()
        {
            return _LogLevel;
        }
    }
}
