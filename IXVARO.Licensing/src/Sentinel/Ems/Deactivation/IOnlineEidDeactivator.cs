/*
 * Two-step contract for deactivating a license key: GeneratePermissionTickets yields tickets for
 * the given activation ids, and UploadRevocationProofs sends back proofs, which
 * IPermissionTicketProcessor can produce from those tickets on a license server.
 */
using IXVARO.Licensing.Sentinel.Rms.Deactivation;
using IXVARO.Licensing.Services.Deactivation;
using System.Collections.Generic;

namespace IXVARO.Licensing.Sentinel.Ems.Deactivation
{
    internal interface IOnlineEidDeactivator
    {
        /*Generate Permission Tickets to Deactivate local files*/
        IEnumerable<PermissionTicket> GeneratePermissionTickets(string licenseKey, IEnumerable<string> activationIds);


        void UploadRevocationProofs(string licenseKey, IEnumerable<RevocationProof> revocationProofs);
    }
}
