using PriviDor.QuaroVik.UfdrDataModel.Model;
using System.Collections.Generic;

namespace PriviDor.QuaroVik.UfdrDataModel.Interfaces
{
    /// <summary>
    /// Defines an object that holds a list of parties/participants.
    /// </summary>
    public interface IPartyList
    {
        /// <returns>HashSet</returns>
        HashSet<PartyModel> GetAllParties();
    }
}
