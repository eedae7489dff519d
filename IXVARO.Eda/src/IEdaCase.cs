using IXVARO.Eda;
using IXVARO.Eda.Models;
using System;

namespace IXVARO.Eda
{
    /// <summary>
    /// This class is a simple wrapper around the exceptions implemented for deleting source and custodians
    /// </summary>
    [Serializable]
    public class DeleteCustodianException : Exception
    {
        /// <summary>
        /// Only a message constructor, so no inner exception can be attached.
        /// </summary>
        public DeleteCustodianException(string message) : base(message) { }
    }

    /// <summary>
    /// This class is a simple wrapper around the exceptions implemented for deleting source and custodians
    /// </summary>
    [Serializable]
    public class DeleteSourceException : Exception
    {
        /// <summary>
        /// Only a message constructor, like DeleteCustodianException.
        /// </summary>
        public DeleteSourceException(string message) : base(message) { }
    }
}
