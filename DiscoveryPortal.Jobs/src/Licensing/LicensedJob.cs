/*
 * Wraps another job so it runs only while a license of the given type is checked out from the
 * licensing service. ExecuteAsync checks out first. If the checkout throws or returns null, the
 * failure is logged, a licensing failure for this job is published on the message bus, and the
 * wrapped job never runs. Otherwise the wrapped job runs and the checkout is handed back in a
 * finally block, so check-in follows success, failure and cancellation alike. JobDefinitionId and
 * CanStart pass straight through to the wrapped job.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DiscoveryPortal.Domain.Licensing;
using DiscoveryPortal.Domain.Messages;
using VELMELIA.Logging;

namespace DiscoveryPortal.Jobs.Licensing
{
    using DiscoveryPortal.Domain.Jobs;

    /// <summary>
    /// Decorator over an IJob which adds checkout and checkin behavior around the job execution
    /// </summary>
    internal class LicensedJob : IJob
    {
        private readonly IJob job;
        private readonly LicenseType license;
        private readonly ILicensingService licensingService;
        private readonly IMessageBus messageBus;

        /// <summary>
        /// Ctor injects IJob, ILicensingService dependencies
        /// </summary>
        public LicensedJob(LicenseType license, IJob job, ILicensingService licensingService, IMessageBus messageBus)
        {
            this.license = license;
            this.job = job;
            this.licensingService = licensingService;
            this.messageBus = messageBus;
        }

        public JobDefinitionId JobDefinitionId => job.JobDefinitionId;

        /// <summary>
        /// Pass-thru call to check if job candidate can run
        /// </summary>
        public bool CanStart() => job.CanStart();

        /// <summary>
        /// Checkout license, call underlying job passthru and checkin license regardless of execution outcome
        /// </summary>
        public async Task ExecuteAsync(CancellationToken cancellationToken)
        {
            // A null here covers two cases: a checkout that threw (AcquireLicense turns the
            // exception into null) and a service that returned null itself.
            var checkout = AcquireLicense();
            if (checkout == null)
            {
                LicenseFailure();
                return;
            }

            // The finally block returns the license even when the wrapped job throws or is
            // cancelled, and the job's exception still reaches the caller after check-in.
            try
            {
                await job.ExecuteAsync(cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                CheckInLicense(checkout);
            }
        }

        private LicenseCheckout AcquireLicense()
        {
            try
            {
                return licensingService.Checkout(license);
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to acquire license for {GetLicenseJobName(license)} job, error: {ex.ToLogMessage()}");
                return null;
            }
        }

        private void CheckInLicense(LicenseCheckout checkout)
        {
            // Check-in errors are logged as warnings and swallowed, so a failed check-in inside
            // the finally block cannot replace an exception thrown by the wrapped job.
            try
            {
                licensingService.CheckIn(checkout);
            }
            catch (Exception ex)
            {
                Log.Warning($"License failed to check in, exception: {ex.ToLogMessage()}");
            }
        }

        private void LicenseFailure()
        {
            Log.Info($"Unable to check out license or licensing connection interruption occurred, job {JobDefinitionId} will be cancelled");
            MessageBusExceptions.LicensingFailure(messageBus, JobDefinitionId);
        }

        /// <summary>
        /// The display name appears only in the checkout error log, and any license type not listed
        /// here is shown as "unknown".
        /// </summary>
        private static string GetLicenseJobName(LicenseType type)
            => type switch
            {
                LicenseType.Wrangler => "Data Wrangler",
                LicenseType.IxvaroToRelativity => "IXVARO to Relativity",
                LicenseType.RelativityToIxvaro => "Relativity to IXVARO",
                LicenseType.IxvaroToRelativityOne => "IXVARO to Relativity One",
                LicenseType.RelativityOneToIxvaro => "Relativity One to IXVARO",
                _ => "unknown",
            };
    }
}
