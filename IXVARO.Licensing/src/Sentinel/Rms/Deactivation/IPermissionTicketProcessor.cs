/*
 * Contract that turns permission tickets into revocation proofs on a given license server, the
 * step between IOnlineEidDeactivator's two calls.
 */
using IXVARO.Licensing.Services.Deactivation;
using System.Collections.Generic;
using System.Linq;

namespace IXVARO.Licensing.Sentinel.Rms.Deactivation
{
    internal interface IPermissionTicketProcessor
    {
        /*Processes permission tickets gathered from the EMS*/
        IEnumerable<RevocationProof> ProcessPermissionTickets(string licenseServer,
            IEnumerable<PermissionTicket> permissionTickets);
    }
}
