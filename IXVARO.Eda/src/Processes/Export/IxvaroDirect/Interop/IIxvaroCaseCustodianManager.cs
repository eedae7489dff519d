using IXVARO.IxvaroInterop.Custodians;
using System.Collections.Generic;

namespace IXVARO.Eda.Processes.Export.IxvaroDirect.Interop
{
    public interface IIxvaroCaseCustodianManager
    {
        /// <summary>
        /// Creates and lists custodians in the IXVARO case.
        /// </summary>
        void CreateCustodian(string custodianName);
        IEnumerable<Custodian> GetAllCustodians();
    }
}
