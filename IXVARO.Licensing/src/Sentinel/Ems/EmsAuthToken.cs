using System;
using System.Collections.Generic;

namespace IXVARO.Licensing.Sentinel.Ems
{
    /// <summary>
    /// EMS transaction result parser.
    /// </summary>
    internal class EmsAuthToken
    {
        #region Public Properties

        /// <summary>
        /// Zero when no result set was given or it lacks "entId".
        /// </summary>
        public int EntitlementId { get; }

        /// <summary>
        /// Session identifier.
        /// </summary>
        public string SessionId { get; }

        /// <summary>
        /// Transaction result from EMS request.
        /// </summary>
        public IDictionary<string, object> ResultSet { get; } = new Dictionary<string, object>();

        #endregion Public Properties

        #region Public Constructors

        /// <summary>
        /// EmsAuthToken
        /// </summary>
        public EmsAuthToken(string sessionId)
        {
            SessionId = sessionId;
        }

        /// <summary>
        /// Constructor for EmsAuthToken
        /// </summary>
        public EmsAuthToken(string sessionId, IDictionary<string, object> resultSet) : this(sessionId)
        {
            // A null result set keeps the empty dictionary, so ResultSet is never null.
            if (resultSet == null)
            {
                return;
            }
            ResultSet = resultSet;
            EntitlementId = SetPropertyFromResultSet("entId");
        }

        #endregion Public Constructors

        #region Private Methods

        /// <summary>
        /// Set values from result set to properties
        /// </summary>
        /// <param name="resultSetPropertyName"></param>
        private int SetPropertyFromResultSet(string resultSetPropertyName)
        {
            if (!ResultSet.ContainsKey(resultSetPropertyName))
            {
                return 0;
            }

            var returnValueRaw = ResultSet[resultSetPropertyName];
            // Throws when the value cannot be converted to an int, for example non-numeric text,
            // and the exception escapes the constructor; a null value gives 0.
            int returnValue = Convert.ToInt32(returnValueRaw);

            return returnValue;
        }

        #endregion Private Methods
    }
}
