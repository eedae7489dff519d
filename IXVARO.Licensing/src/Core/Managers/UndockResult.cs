using System;

namespace IXVARO.Licensing.Core.Managers
{
    /// <summary>
    /// Outcome of lending a feature for offline use.
    /// </summary>
    public class UndockResult
    {
        public string FeatureName { get; set; }

        public UndockStatus Result { get; set; }

        /// <summary>
        /// Null when the undock failed.
        /// </summary>
        public DateTime? ExpirationDate { get; set; }

        /// <summary>
        /// Set only when the undock failed.
        /// </summary>
        public Exception Exception { get; set; }
    }

    public enum UndockStatus
    {
        Successful,
        HasAdjustedExpiration,
        Failed
    }
}
