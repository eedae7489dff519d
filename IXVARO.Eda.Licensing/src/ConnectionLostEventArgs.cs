using System;
using System.Collections.Generic;

namespace IXVARO.Eda.Licensing
{
    /// <summary>
    /// Represents the type of licenses that were lost. This should be attached to the
    /// <see cref="EventArgs"/> on the <see cref="IEdaLicenseManager.LicenseConnectionLost"/>
    /// event.
    /// </summary>
    public class ConnectionLostEventArgs : EventArgs
    {
        public readonly Exception Exception = null;

        [Obsolete]
        public readonly Dictionary<EdaLicense, int> LicensesLost;

        /// <summary>
        /// Starts with an empty LicensesLost dictionary, so the obsolete field is never null on
        /// this path.
        /// </summary>
        public ConnectionLostEventArgs(Exception ex)
            : this(new Dictionary<EdaLicense, int>(), ex)
        {
        }

        [Obsolete]
        public ConnectionLostEventArgs(Dictionary<EdaLicense, int> licensesLost, Exception ex)
        {
            LicensesLost = licensesLost;
            Exception = ex;
            
            // Always starts false; handlers set it to mark the event as dealt with.
            Handled = false;
        }

        /// <summary>
        /// Only the Exception is carried over from the core event args.
        /// </summary>
        public ConnectionLostEventArgs(IXVARO.Licensing.Core.Managers.ConnectionLostEventArgs licensesLost) : this(licensesLost.Exception)
        {
        }

        public bool Handled { get; set; }
    }
}
