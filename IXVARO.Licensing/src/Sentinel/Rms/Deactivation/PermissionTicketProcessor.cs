/*
 * Turns permission tickets into revocation proofs: the RMS client creates a proof for each ticket,
 * and the proof is paired with that ticket's activation id. The list is built eagerly in ticket
 * order, so one failing ticket throws before any proof is returned.
 */
using System.Collections.Generic;

namespace IXVARO.Licensing.Sentinel.Rms.Deactivation;

internal class PermissionTicketProcessor : IPermissionTicketProcessor
{
    private readonly IRmsClient RmsClient;

    public PermissionTicketProcessor(IRmsClient rmsClient)
    {
        RmsClient = rmsClient;
    }

    public IEnumerable<RevocationProof> ProcessPermissionTickets(string licenseServer, IEnumerable<Services.Deactivation.PermissionTicket> permissionTickets)
    {
        var revocationProofs = new List<RevocationProof>();

        foreach (var permissionTicket in permissionTickets)
        {
            var proof = RmsClient.CreateProof(licenseServer, permissionTicket);
            revocationProofs.Add(new RevocationProof
            {
                ActivationId = permissionTicket.ActivationId,
                Proof = proof
            });
        }

        return revocationProofs;
    }
}
