/*
 * LicensingService throws it from AuthorizeProcess and DeAuthorizeProcess while no license manager
 * has been connected. It adds no state, and its constructors only forward to
 * EdaLicensingException.
 */
using System;
using System.Runtime.Serialization;

namespace IXVARO.Eda.Services.Licensing
{
    [Serializable]
    public class NotConnectedException : EdaLicensingException
    {
        public NotConnectedException()
        {
            
        }

        public NotConnectedException(string message) : base(message)
        {
            
        }

        public NotConnectedException(string message, Exception inner) : base(message, inner)
        {

        }

        protected NotConnectedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            
        }
    }
}
