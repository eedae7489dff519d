using System;
using System.Runtime.Serialization;

namespace IXVARO.Eda.Licensing
{
    /// <summary>
    /// An exception that is thrown when an attempt is made to check out an EDA license that is not allowed
    /// to be used with the current software version.
    /// </summary>
    [Serializable]
    public class InvalidSoftwareVersionException : LicenseException
    {
        /// <summary>
        /// The parameterless form supplies a fixed user-facing maintenance message.
        /// </summary>
        public InvalidSoftwareVersionException()
            : this("This license key is no longer authorized for upgrades. In order to install updates, you must be under a current maintenance contract. Please contact a ZalsaRen representative to resolve this issue.")
        {
        }

        public InvalidSoftwareVersionException(string message)
            : base(message)
        {
        }

        public InvalidSoftwareVersionException(string message, Exception inner) 
            : base(message, inner)
        { }

        /// <summary>
        /// Lets the [Serializable] exception be rebuilt when it is deserialized; keep it in sync if
        /// fields are added.
        /// </summary>
        protected InvalidSoftwareVersionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
