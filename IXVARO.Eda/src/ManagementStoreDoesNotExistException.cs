/*
 * A serializable exception type with parameterless, message and serialization constructors. It
 * offers no constructor that takes an inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace IXVARO.Eda
{
    [Serializable]
    public class ManagementStoreDoesNotExistException : Exception
    {
        public ManagementStoreDoesNotExistException() { }
        public ManagementStoreDoesNotExistException(string message) : base(message) { }
        protected ManagementStoreDoesNotExistException(
            SerializationInfo info,
            StreamingContext context) : base(info, context) { }
    }
}
