using System;
using System.Collections.Generic;

namespace IXVARO.Licensing.Core.Managers
{
    /// <summary>
    /// Licenses of one license server: feature lookup, check-out and check-in, and validation of
    /// what is checked out. Disposing checks in everything still held.
    /// </summary>
    public interface ILicenseManager : IDisposable
    {
        /// <summary>
        /// Raised when the periodic validation of checked-out licenses fails.
        /// </summary>
        event EventHandler<ConnectionLostEventArgs> ConnectionLost;

        bool CanConnect();

        IEnumerable<FeatureInfo> GetAllFeatures();

        /// <summary>
        /// Null when the server has no such feature.
        /// </summary>
        FeatureInfo GetFeature(string featureName);

        void CheckOut(string featureName);

        void CheckIn(string featureName);

        bool AreLicensesValid();
    }
}
