/*
 * Signals that an archive holds no recognisable NSRL entry; the zip and ISO readers throw it, and
 * the protected constructor supports serialization.
 */
using System;
using System.Runtime.Serialization;

namespace IXVARO.NistConfiguration.NsrlLoader
{
    [Serializable]
    public class InvalidNsrlFileException : Exception
    {
        public InvalidNsrlFileException() : base()
        {
        }

        public InvalidNsrlFileException(string message) : base(message)
        {
        }

        public InvalidNsrlFileException(string message, Exception inner) : base(message, inner)
        {
        }

        protected InvalidNsrlFileException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
