using System;
using System.Collections.Generic;
using System.Linq;
using IXVARO.Eda.Licensing;

namespace IXVARO.Eda.Services.Licensing
{
    /// <summary>
    /// Base functionality for a licensing service to manage checkout and checkin
    /// of an <see cref="EdaLicense"/>.
    /// </summary>
    public abstract class LicensingServiceBase
    {
        #region Fields        
        /// <summary>
        /// Maps each licensed process to the license set it consumes. A process missing from this
        /// map, including None, makes GetEdaLicense throw KeyNotFoundException.
        /// </summary>
        private static readonly IDictionary<LicenseProcess, EdaLicense> s_processMap = new Dictionary<LicenseProcess, EdaLicense>
        {
            { LicenseProcess.Agent, EdaLicense.Worker },
            { LicenseProcess.DesktopInterface, EdaLicense.Primary },
            { LicenseProcess.WebLogin, EdaLicense.Web },
            { LicenseProcess.OcrAbbyy, EdaLicense.OcrAbbyy },
            { LicenseProcess.OcrExpervision, EdaLicense.OcrExpervision },
            { LicenseProcess.Analytics, EdaLicense.NearDup },
            { LicenseProcess.WebReview, EdaLicense.WebReview },
            { LicenseProcess.IxvaroImportAgent, EdaLicense.IxvaroImportAgent },
            { LicenseProcess.IxvaroImagingAgent, EdaLicense.IxvaroImagingAgent },
        };
        /// <summary>
        /// One entry per checkout, so duplicates are expected. The shared-license processes are
        /// reference counted by how many times they appear here.
        /// </summary>
        private readonly IList<LicenseProcess> _activeProcesses = new List<LicenseProcess>();
        #endregion

        #region Static Methods
        /// <summary>
        /// Gets the <seealso cref="EdaLicense" /> associated with the specified
        /// <seealso cref="LicenseProcess" />. This <seealso cref="EdaLicense" /> represents
        /// the set of licenses/counts required to perform the operations associated
        /// with the specified <seealso cref="LicenseProcess" />.
        /// </summary>
        /// <param name="process">The <seealso cref="LicenseProcess" />.</param>
        /// <returns>The <seealso cref="EdaLicense" /> associated with that process.</returns>
        protected static EdaLicense GetEdaLicense(LicenseProcess process)
        {
            // Throws for any process not in the map. Callers reach this only after RequiresCheckIn
            // or RequiresCheckout has returned true, which filters out None.
            return s_processMap[process];
        }
        #endregion


        #region Abstract Methods
        /// <summary>
        /// Increments the count on the specified license.
        /// </summary>
        /// <param name="license"></param>
        protected abstract void CheckInEdaLicense(EdaLicense license);

        /// <summary>
        /// Decrements the count on the specified license.
        /// </summary>
        /// <param name="license"></param>
        protected abstract void CheckOutEdaLicense(EdaLicense license);
        #endregion

        #region Methods
        /// <summary>
        /// Begins licensing checkin for specific license process.
        /// </summary>
        /// <param name="process"></param>
        protected void CheckInProcess(LicenseProcess process)
        {

            // Check if we need to do a checkin (if another active process still uses the license, we don't do a checkin).
            if (RequiresCheckIn(process))
            {
                // Get license to check-in.
                EdaLicense license = GetEdaLicense(process);

                // Check in the EdaLicense
                try
                {
                    CheckInEdaLicense(license);
                }
                catch (Exception ex)
                {
                    // The process stays in the active list when check-in fails, because the throw
                    // skips the removal below.
                    throw new EdaLicensingException(string.Format("Failed to deauthorize process [{0}].", process), ex);
                }
            }

            // Remove process from active list
            if (_activeProcesses.Contains(process))
            {
                // Remove drops only one occurrence, which matches one checkout of a shared
                // license.
                _activeProcesses.Remove(process);
            }
        }

        /// <summary>
        /// Begins licensing checkout for specific license process.
        /// </summary>
        /// <param name="process"></param>
        protected void CheckOutProcess(LicenseProcess process)
        {
            // Check if we need to do a checkout (if specific license is already checked out, we don't do a checkout).
            if (RequiresCheckout(process))
            {
                // Get license to checkout.
                EdaLicense license = GetEdaLicense(process);

                // Check out the EdaLicense
                try
                {
                    // If the checkout throws, the process is not added to the active list, so a
                    // later check-in cannot release a license that was never taken.
                    CheckOutEdaLicense(license);
                }
                catch(Exception ex)
                {
                    throw new NotAuthorizedException(string.Format("Unable to authorize process [{0}].", process), ex);
                }
            }

            // Add process to active list
            _activeProcesses.Add(process);
        }

        /// <summary>
        /// Called before the process is removed, so the current caller is still counted. A count
        /// above one means another holder remains. Example: two Analytics entries give 2 &gt; 1, so
        /// nothing is checked in.
        /// </summary>
        private bool RequiresCheckIn(LicenseProcess process)
        {
            // No license for this process.
            if (process.Equals(LicenseProcess.None))
            {
                return false;
            }

            // The process has a license, but another process that needs a license is still running.
            if (process.Equals(LicenseProcess.OcrAbbyy) && (_activeProcesses.Where(c => LicenseProcess.OcrAbbyy.Equals(c)).Count() > 1))
            {
                return false;
            }
            if (process.Equals(LicenseProcess.Analytics) && (_activeProcesses.Where(c => LicenseProcess.Analytics.Equals(c)).Count() > 1))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// OcrAbbyy and Analytics are checked out once and shared. Every other process checks out
        /// again on each call.
        /// </summary>
        private bool RequiresCheckout(LicenseProcess process)
        {
            // No license for this process.
            if (process.Equals(LicenseProcess.None))
            {
                return false;
            }

            // The process has a license, but was already checked-out for another process.
            if (process.Equals(LicenseProcess.OcrAbbyy) && _activeProcesses.Contains(LicenseProcess.OcrAbbyy))
            {
                return false;
            }
            if (process.Equals(LicenseProcess.Analytics) && _activeProcesses.Contains(LicenseProcess.Analytics))
            {
                return false;
            }

            return true;
        }
        #endregion
    }
}
