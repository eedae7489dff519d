/*
 * Licensing exception for a missing configuration. The parameterless constructor supplies the
 * default text "No configuration specified", and the protected constructor supports serialization.
 */
using System;
using System.Runtime.Serialization;

namespace IXVARO.Eda.Licensing
{
    [Serializable]
    public class NotConfiguredException : LicenseException
    {
        public NotConfiguredException()
            : base("No configuration specified")
        {
           
        }

        public NotConfiguredException(string message)
            : base(message)
        { }

        protected NotConfiguredException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
