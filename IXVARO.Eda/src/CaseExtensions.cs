/*
 * Small checks on a case and on database exceptions: whether duplicate prioritization can be used,
 * how a database error is classified from its message text, and whether a case reference is null.
 */
using IXVARO.Eda.Models;
using IXVARO.Eda.Util;
using IXVARO.EdaRepository;
using Microsoft.Data.SqlClient;
using System;
using System.Data.Common;

namespace IXVARO.Eda
{
    /// <summary>
    /// Defines Extension Methods to the EdaCase Data Object.
    /// </summary>
    public static class CaseExtensions
    {
        /// <summary>
        /// Determines whether [duplicate prioritization available] [the specified eda case].
        /// </summary>
        /// <param name="edaCase">The eda case.</param>
        /// <returns></returns>
        public static bool IsDuplicatePrioritizationAvailable(this IEdaCase edaCase)
        {
            // All three conditions must hold: deduplication on, prioritization on, and a SHA-384
            // or SHA-1 method. Any other method gives false.
            return ((edaCase.Properties.DeduplicationEnabled == true) &&
                (edaCase.Properties.DuplicatePrioritizationEnabled == true) &&
                ((edaCase.Properties.DeduplicationMethod == DeduplicationMethods.Sha384) ||
                (edaCase.Properties.DeduplicationMethod == DeduplicationMethods.Sha1)));
        }


        public static bool IsLoginFailedException(this DbException ex)
        {
            // The classification rests only on the leading message text, not on an error number.
            return ex.Message.StartsWith("Cannot open database");
        }

        public static bool IsMissingColumnException(this DbException ex)
        {
            return ex.Message.StartsWith("Invalid column name");
        }

        public static bool Valid(this IEdaCase edaCase)
        {
            // Only tests for null.
            if (edaCase == null) return false;
            return true;
        }

    }
}
