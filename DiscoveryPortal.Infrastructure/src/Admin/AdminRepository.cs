/*
 * Records whether the EULA has been accepted, in the user data store under one fixed key.
 * AcceptEula writes a private record with the flag set and the current UTC time. GetEulaState
 * reads that record back and exposes only the flag, treating a missing record as not accepted.
 */
using DiscoveryPortal.Domain.Admin;
using DiscoveryPortal.Infrastructure.Store;
using System;

namespace DiscoveryPortal.Infrastructure.Admin
{
    internal sealed class AdminRepository : IAdminRepository
    {
        public AdminRepository(IUserDataStore dataStore)
        {
            this.dataStore = dataStore;
        }

        public void AcceptEula()
        {
            EulaDataKey key = new EulaDataKey();

            var internalState = new EulaInternalState()
            {
                IsAccepted = true,
                AcceptedDateTime = DateTime.UtcNow
            };

            dataStore.Store(key, internalState);
        }

        public EulaState GetEulaState()
        {
            EulaDataKey key = new EulaDataKey();

            var internalState = dataStore.Read<EulaInternalState>(key);

            // No stored record, such as before the first AcceptEula call, reads as not accepted.
            if (internalState == null)
            {
                return new EulaState()
                {
                    IsAccepted = false
                };
            }

            return new EulaState()
            {
                IsAccepted = internalState.IsAccepted
            };
        }

        #region Private Nested Classes

        /// <summary>
        /// Both methods build this key fresh. As a record it compares by value, and the fixed Key
        /// string pairs writes with reads, so changing it makes GetEulaState look up a different
        /// entry than earlier AcceptEula calls wrote.
        /// </summary>
        sealed record EulaDataKey : IDataStoreKey
        {
            public string Collection => null;

            public string Key => "EulaAcceptance.04.2020";
        }

        record EulaInternalState
        {
            public bool IsAccepted { get; init; }

            /// <summary>
            /// Written on acceptance but never surfaced by GetEulaState.
            /// </summary>
            public DateTime AcceptedDateTime { get; init; }
        }

        #endregion Private Nested Classes

        #region Private Fields

        private readonly IDataStore dataStore;

        #endregion Private Fields
    }
}
