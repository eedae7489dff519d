using IXVARO.EdaData;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace IXVARO.EdaData.Management
{
    /// <summary>
    /// Case record. Identity for sets and lookups comes only from Uuid through Comparer, not from
    /// reference equality.
    /// </summary>
    [DebuggerDisplay("{Name, nq}, Schema v.{SchemaVersion}")]
    public sealed class EdaCaseListing
    {
        public bool Active { get; set; }

        public int AuthMode { get; set; }

        public int? ClientId { get; set; }

        public string Client { get; set; } = string.Empty;

        /// <summary>
        /// The username of the user who created this case.
        /// </summary>
        public string Creator { get; init; } = string.Empty;

        public DateTime? Created { get; init; }

        public DateTime? DateInactive { get; init; }

        public string DatabaseName { get; set; } = string.Empty;

        public bool Deleted { get; init; }

        public string Description { get; set; } = string.Empty;

        public string EncryptedPassword { get; set; } = string.Empty;

        public string HomeDir { get; set; } = string.Empty;

        /// <summary>
        /// The username of the user that most recently opened the EDA
        /// case. The last user is blank until the first open takes
        /// place.
        /// </summary>
        public string LastOpenedBy { get; init; } = string.Empty;

        /// <summary>
        /// The date and time this case was last opened.
        /// </summary>
        public DateTime? LastOpened { get; set; }

        public string Login { get; set; } = string.Empty;

        public string Matter { get; set; } = string.Empty;

        public string Name { get; set; } = string.Empty;

        public string PropertiesEx { get; init; } = string.Empty;

        public int SchemaVersion { get; set; }

        public string Server { get; set; } = string.Empty;

        public bool Suspended { get; init; }

        public DateTime? SuspendedOn { get; init; }

        /// <summary>
        /// The username of the user who suspended this case.
        /// </summary>
        public string SuspendedBy { get; init; } = string.Empty;

        public int SuspensionType { get; init; }

        public string Uuid { get; set; } = string.Empty;

        public bool WorkPending { get; set; }

        public int WorkPriority { get; init; }

        public string WorkDesc { get; init; } = string.Empty;

        public string WorkRules { get; init; } = string.Empty;

        /// <summary>
        /// Shared stateless instance, so one comparer can be reused by every dictionary or Distinct
        /// call.
        /// </summary>
        public static IEqualityComparer<EdaCaseListing> Comparer { get; } = new EdaCaseListingEqualityComparer();
    }

    /// <summary>
    /// Two listings are equal when their Uuid matches, whatever their other fields hold.
    /// </summary>
    internal sealed class EdaCaseListingEqualityComparer : IEqualityComparer<EdaCaseListing>
    {
        public bool Equals(EdaCaseListing x, EdaCaseListing y)
        {
            // A null on either side, including both null, is unequal.
            if (x == null || y == null)
            {
                return false;
            }

            return x.Uuid == y.Uuid;
        }

        /// <summary>
        /// Uuid must not be null here, or this throws. It defaults to an empty string, so all unset
        /// listings share one hash.
        /// </summary>
        public int GetHashCode(EdaCaseListing obj)
        {
            return obj.Uuid.GetHashCode();
        }
    }
}
