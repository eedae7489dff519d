/*
 * Four exception types that carry only a message and an optional inner exception. They differ only
 * by type, so callers can catch each kind of group name rejection separately. Each has the
 * standard four constructors. The protected SerializationInfo constructor lets the [Serializable]
 * type be rebuilt from serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace IXVARO.Eda.SearchGrouping
{
    [Serializable]
    public class DuplicateGroupNameException : Exception
    {
        public DuplicateGroupNameException() { }
        public DuplicateGroupNameException(string message) : base(message) { }
        public DuplicateGroupNameException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Needed for [Serializable] exceptions, so the base Exception can restore its message and
        /// inner exception from serialized data.
        /// </summary>
        protected DuplicateGroupNameException(
    SerializationInfo info,
    StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class GroupNameTooLongException : Exception
    {
        public GroupNameTooLongException() { }
        public GroupNameTooLongException(string message) : base(message) { }
        public GroupNameTooLongException(string message, Exception inner) : base(message, inner) { }
        protected GroupNameTooLongException(
    SerializationInfo info,
    StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class InvalidGroupNameException : Exception
    {
        public InvalidGroupNameException() { }
        public InvalidGroupNameException(string message) : base(message) { }
        public InvalidGroupNameException(string message, Exception inner) : base(message, inner) { }
        protected InvalidGroupNameException(
    SerializationInfo info,
    StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class EmptyGroupNameException : Exception
    {
        public EmptyGroupNameException() { }
        public EmptyGroupNameException(string message) : base(message) { }
        public EmptyGroupNameException(string message, Exception inner) : base(message, inner) { }
        protected EmptyGroupNameException(
    SerializationInfo info,
    StreamingContext context) : base(info, context) { }
    }
}
