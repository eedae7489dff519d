using System;

namespace IXVARO.SevenZipUtils.SevenZipLib
{
    /// <summary>
    /// Thrown when an archive cannot be opened; OperationResult tells why (IncorrectPassword when
    /// the archive needs a password that was not given or is wrong).
    /// </summary>
    public class SevenZipLibException : Exception
    {
        public SevenZipLibException(string message, OperationResult operationResult, Exception inner = null)
            : base(message, inner)
        {
            OperationResult = operationResult;
        }

        public OperationResult OperationResult { get; }
    }
}
