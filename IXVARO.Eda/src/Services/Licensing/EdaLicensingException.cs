/*
 * Base exception for licensing failures. NotConnectedException and NotAuthorizedException derive
 * from it, so one catch covers both. Every constructor, including the serialization one, simply
 * forwards to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace IXVARO.Eda.Services.Licensing
{
    [Serializable]
    public class EdaLicensingException : Exception
    {
        public EdaLicensingException()
        {
            
        }

        public EdaLicensingException(string message) : base(message)
        {
            
        }

        public EdaLicensingException(string message, Exception inner) : base(message, inner)
        {

        }

        protected EdaLicensingException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            
        }
    }
}
