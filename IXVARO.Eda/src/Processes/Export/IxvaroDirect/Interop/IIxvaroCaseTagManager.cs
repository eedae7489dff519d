using System.Collections.Generic;

namespace IXVARO.Eda.Processes.Export.IxvaroDirect.Interop
{
    public interface IIxvaroCaseTagManager
    {
        /// <summary>
        /// Adds the given tag fields to the IXVARO case where they are missing.
        /// </summary>
        void EnsureTagFieldsExist(IEnumerable<string> tagFields);
    }
}
