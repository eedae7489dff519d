namespace IXVARO.Licensing.Sentinel.Ems.Deactivation
{
    using System.Collections.Generic;
    using VELMELIA.Logging;
    using IXVARO.Licensing.Sentinel.Rms.Deactivation;
    using Parsers;
    using Services.Deactivation;

    /// <summary>
    /// Provides an implementation of <see cref="IOnlineEidDeactivator"/>.
    /// </summary>
    internal class OnlineEidDeactivator : OnlineEidActivityBase, IOnlineEidDeactivator
    {
        /// <summary>
        /// Intializes a new instance of the <see cref="OnlineEidDeactivator"/> class.
        /// </summary>
        /// <param name="emsCore">The <see cref="IEmsCore"./> implementation that will be used.</param>
        public OnlineEidDeactivator(IEmsCore emsCore, IEmsResponseReader responseReader) : base(emsCore, responseReader)
        {
        }

        /// <summary>
        /// Gets a collection of permission tickets from the server.
        /// </summary>
        /// <param name="licenseKey">The serial number.</param>
        /// <param name="activationIds">The activation Ids.</param>        
        /// <returns>A list of <see cref="PermissionTicket"/>.</returns>
        public IEnumerable<PermissionTicket> GeneratePermissionTickets(string licenseKey, IEnumerable<string> activationIds)
        {
            var permissionTickets = new List<PermissionTicket>(); 
            // Tickets come back in the order of the activation ids. Ids that are already
            // deactivated or invalid are skipped with a warning, so the result can be shorter than
            // the input.
            foreach (var aid in activationIds)
            {
                try
                {
                    var response = this.EmsCore.GenerateRevocationPermissionTicket(licenseKey, aid);
                    var permission = this.ResponseReader.GetPermissionTicket(response);
                permissionTickets.Add(new PermissionTicket { ActivationId = aid, Ticket = permission });
            }
                catch (AlreadyDeactivatedException aex)
                {
                    Log.Warning("Exception thrown. This activation ID will be ignored. " + aex.ToLogMessage());
                }
                catch (InvalidActivationIdException aex)
                {
                    Log.Warning("Exception thrown. This activation ID will be ignored. " + aex.ToLogMessage());
                }
                catch (GeneratePermissionTicketException gex)
                {
                    Log.Error("Exception thrown. " + gex.ToLogMessage());
                    // A failure to generate a ticket aborts the whole batch, and any tickets
                    // already collected are discarded.
                    throw;
                }
            }

            return permissionTickets;
        }

        /// <summary>
        /// Uploads the revocation proofs to the server.
        /// </summary>
        /// <param name="licenseKey">The serial number.</param>
        /// <param name="revocationProofs">The collection of <see cref="RevocationProof"/>.</param>
        public void UploadRevocationProofs(string licenseKey, IEnumerable<RevocationProof> revocationProofs)
        {
            try
            {
                // All proofs go up in one call, so an invalid activation id only logs a warning
                // and the upload is treated as done.
                this.EmsCore.UploadRevocationProof(licenseKey, revocationProofs);
            }
            catch (InvalidActivationIdException aex)
            {
                Log.Warning("Exception thrown. This activation ID will be ignored.  " + aex.ToLogMessage());
            }
            catch (UploadRevocationProofException gex)
            {
                Log.Error("Exception thrown. " + gex.ToLogMessage());
                // Rethrowing keeps the original stack trace for the caller.
                throw;
            }
        }
    }
}
