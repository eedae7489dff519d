using PriviDor.QuaroVik.UfdrDataModel.Configuration;
using PriviDor.QuaroVik.UfdrDataModel.Model;
using System.Collections.Generic;

namespace PriviDor.QuaroVik.UfdrDataModel.Interfaces
{
    /// <summary>
    /// Defines an object whose participants can be reconciled with the owner listing.
    /// </summary>
    public interface IReconcileParticipants
    {
        /// <summary>
        /// Reconcile the Participants from the newly found object with the owner listing.
        /// </summary>
        /// <param name="options">The parser options this will optionally give logging warnings/errors with respect to the owner listing mention, it will just compare and set if it's the same (ignoring case) and Participant Party Identifier is the same as the owner's.</param>
        /// <param name="participantList">The set of participant parties.</param>
        void ReconcileParticipants(UfdrOptions options, HashSet<PartyModel> participantList);
    }
}
