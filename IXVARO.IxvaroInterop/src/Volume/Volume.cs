/*
 * Holds one volume row, an ID and a path. Equality and hash code use only the path, compared
 * without regard to case, so two volumes with different IDs but the same path are equal.
 */
using System;
using VELMELIA.GenUtils.Extensions;

namespace IXVARO.IxvaroInterop.Volume
{
    public class Volume
    {
        internal Volume() {}

        public int ID { get; set; }
        public string Path { get; set; }

        public override bool Equals(object obj)
        {
            return obj != null && (obj is Volume) && Equals((Volume)obj);
        }

        public override int GetHashCode()
        {
            // Path hashing ignores case, matching Equals. A null Path throws here.
            return StringComparer.InvariantCultureIgnoreCase.GetHashCode(Path);
        }

        public override string ToString()
        {
            return $"[{ID}: {Path}]";
        }

        private bool Equals(Volume obj)
        {
            return String.Compare(Path, obj.Path, StringComparison.InvariantCultureIgnoreCase) == 0;
        }
    }
}
