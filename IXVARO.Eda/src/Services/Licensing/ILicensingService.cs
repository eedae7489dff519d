/*
 * Names the processes a license can cover and declares the service that authorizes, deauthorizes
 * and checks them against a LicensingConfiguration passed to Connect. The service is IDisposable,
 * so its owner must dispose it.
 */
using System;
using IXVARO.Eda.Licensing;

namespace IXVARO.Eda.Services.Licensing
{
    public enum LicenseProcess
    {
        /// <summary>
        /// None is 0, the enum's default value.
        /// </summary>
        None,
        DesktopInterface,
        WebLogin,
        Agent,
        Analytics,
        OcrAbbyy,
        OcrExpervision,
        WebReview,
        IxvaroImportAgent,
        IxvaroImagingAgent
    }

    public interface ILicensingService : IDisposable
    {
        /// <summary>
        /// Occurs if the License Manager can't connect and retry attempts fail
        /// </summary>
        event EventHandler<LicenseConnectionLostEventArgs> LicenseConnectionLost;

        void AuthorizeProcess(LicenseProcess process);
        void DeAuthorizeProcess(LicenseProcess process);
        void Connect(LicensingConfiguration licensingConfiguration);
        bool IsValidConfiguration(LicensingConfiguration licensingConfiguration);

        bool CanPerformProcess(LicenseProcess process);
    }
}
