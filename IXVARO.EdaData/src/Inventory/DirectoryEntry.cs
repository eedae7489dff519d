/*
 * Directory record compared by value. Two entries are equal when both Id and Path match.
 * GetHashCode mixes the same two fields, so equal entries always hash alike and can serve as set
 * or dictionary keys.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace IXVARO.EdaData.Inventory
{
    [DebuggerDisplay("Id: {Id}")]
    public sealed class DirectoryEntry
    {
        public DateTime Created { get; init; }

        public int Id { get; init; }

        public string Path { get; init; }

        public static bool Equals(DirectoryEntry left, DirectoryEntry right)
        {
            // Two null references count as equal, so callers can compare possibly-null entries
            // without a guard.
            if (left is null && right is null)
            {
                return true;
            }

            if (left is null || right is null)
            {
                return false;
            }

            // Created is left out, so entries that differ only in creation time are equal. Path
            // uses ordinal, case-sensitive string equality.
            return left.Id == right.Id && left.Path == right.Path;
        }

        public override bool Equals(object obj)
        {
            return obj is DirectoryEntry entry && Equals(this, entry);
        }

        public override int GetHashCode()
        {
            var hashCode = 1763280214;
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Path);
            return hashCode;
        }
    }
}
