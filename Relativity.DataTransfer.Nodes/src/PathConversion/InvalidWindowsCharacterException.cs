using System;

namespace Relativity.DataTransfer.Nodes.PathConversion
{
    /// <inheritdoc />
    /// <summary>
    /// This exception that will be thrown when the
    /// input path contains unacceptable characters for Windows.
    /// </summary>
    [Serializable]
    public class InvalidWindowsCharacterException : InvalidPathCharacterException
    {
        /// <summary>
        /// Has only a parameterless constructor, so the message is the default Exception text.
        /// </summary>
        public InvalidWindowsCharacterException()
        {
        }
    }
}
