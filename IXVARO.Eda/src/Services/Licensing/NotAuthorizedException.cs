/*
 * Adds no state or behavior of its own. Each of its four constructors forwards to
 * EdaLicensingException, so handlers for the base type also catch it, and it differs only by type.
 */
using System;
using System.Runtime.Serialization;

namespace IXVARO.Eda.Services.Licensing
{
    [Serializable]
    public class NotAuthorizedException : EdaLicensingException
    {
        public NotAuthorizedException()
        {
            
        }

        public NotAuthorizedException(string message) : base(message)
        {
            
        }

        public NotAuthorizedException(string message, Exception inner) : base(message, inner)
        {

        }

        protected NotAuthorizedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            
        }
    }
}
