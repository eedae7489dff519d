/*
 * Exception for file identification failures that carries a numeric ErrorCode alongside the
 * optional message and inner exception.
 */
using System;

namespace IXVARO.FileIdentification
{
    public class FileIdentificationException : Exception
    {
        public FileIdentificationException(int errorCode, string message = null, Exception inner = null)
            : base(message, inner)
        {
            ErrorCode = errorCode;
        }
        
        public int ErrorCode { get; set; }
    }
}
