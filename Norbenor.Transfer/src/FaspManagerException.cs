using System;

namespace Norbenor.Transfer
{
    /// <summary>
    /// Fasp Manager Exception class.
    /// All exceptions from this library are of this type.
    /// </summary>
    public class FaspManagerException : Exception
    {
        /// <summary>
        /// Constructors are internal so that only this library raises this type; callers only catch
        /// it.
        /// </summary>
        internal FaspManagerException() : base("Unknown Error")
        {
        }

        /// <summary>
        /// Wraps an inner exception without a specific message.
        /// </summary>
        internal FaspManagerException(Exception e) : base("Unknown Error", e)
        {
        }

        internal FaspManagerException(String message, Exception e) : base(message, e)
        {
        }

        internal FaspManagerException(String msg) : base(msg)
        {
        }    
    }
}
