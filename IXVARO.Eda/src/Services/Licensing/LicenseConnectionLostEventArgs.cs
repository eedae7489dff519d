/*
 * Event data that LicensingService passes with LicenseConnectionLost. The service uses the
 * parameterless constructor, so Exception is null there; handlers can set Handled.
 */
using System;

namespace IXVARO.Eda.Services.Licensing
{
    public class LicenseConnectionLostEventArgs : EventArgs
    {
        public EdaLicensingException Exception { get; private set; }

        public bool Handled { get; set; }

        public LicenseConnectionLostEventArgs()
            : this(null)
        {
        }

        public LicenseConnectionLostEventArgs(EdaLicensingException exception)
        {
            Exception = exception;
        }
    }
}
