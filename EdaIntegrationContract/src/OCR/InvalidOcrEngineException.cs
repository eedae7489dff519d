namespace EdaIntegrationContract.OCR
{
    using System;

    /// <summary>
    /// Thrown when OCR Engines are set incorrectly.
    /// </summary>
    public class InvalidOcrEngineException : Exception
    {
        /// <summary>
        /// Both constructors only pass through to Exception. Callers tell a bad engine setting
        /// apart by this type, not by the message text.
        /// </summary>
        public InvalidOcrEngineException(string message) : base(message)
        {
        }

        public InvalidOcrEngineException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
