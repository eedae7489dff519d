/*
 * Deactivates a license key in three steps that must run in order: permission tickets are
 * generated for the given activation IDs, the license server turns them into revocation proofs,
 * and those proofs are uploaded under the same key.
 */
using System.Collections.Generic;
using IXVARO.Licensing.Core;
using IXVARO.Licensing.Sentinel.Ems.Deactivation;
using IXVARO.Licensing.Sentinel.Rms.Deactivation;

namespace IXVARO.Licensing.Models
{
    internal class OnlineDeactivationModel : IOnlineDeactivationModel
    {
        private readonly IDeactivationCapabilityValidator DeactivationCapabilityValidator;
        private readonly IOnlineEidDeactivator OnlineEidDeactivator;
        private readonly IPermissionTicketProcessor PermissionTicketProcessor;

        public OnlineDeactivationModel(IPermissionTicketProcessor permissionTicketProcessor,
            IOnlineEidDeactivator onlineEidDeactivator,
            IDeactivationCapabilityValidator deactivationCapabilityValidator)
        {
            PermissionTicketProcessor = permissionTicketProcessor;
            OnlineEidDeactivator = onlineEidDeactivator;
            DeactivationCapabilityValidator = deactivationCapabilityValidator;
        }

        /// <summary>
        /// Each step consumes the previous step's output, so an exception at any step stops the
        /// rest; a failure after the server has processed the tickets leaves its proofs not
        /// uploaded.
        /// </summary>
        public void DeactivateLicenseKey(string licenseServer, string licenseKey, IEnumerable<string> activationIds)
        {
            // Checked first so nothing is generated or sent when deactivation is not possible;
            // callers get CannotDeactivateException rather than a false result.
            if (!DeactivationCapabilityValidator.CanDeactivate())
            {
                throw new CannotDeactivateException();
            }
            // Generate a permission ticket for each activation
            var permissionTickets = OnlineEidDeactivator.GeneratePermissionTickets(licenseKey, activationIds);
            // Pass the permission ticket to the server to get a revocation proof for each activation
            var revocationProofs = PermissionTicketProcessor.ProcessPermissionTickets(licenseServer, permissionTickets);
            // Submit the revocation proofs to the cloud server
            OnlineEidDeactivator.UploadRevocationProofs(licenseKey, revocationProofs);
        }
    }
}
