using System.Collections.Generic;
using System.Linq;

namespace DiscoveryPortal.Common
{
    /// <summary>
    /// An object compared by the values it is made of (<see cref="GetAtomicValues"/>), not by
    /// reference; only objects of the same type can be equal.
    /// </summary>
    public abstract class ValueObject
    {
        protected abstract IEnumerable<object> GetAtomicValues();

        public override bool Equals(object obj)
        {
            if (obj == null || obj.GetType() != GetType())
            {
                return false;
            }
            return GetAtomicValues().SequenceEqual(((ValueObject)obj).GetAtomicValues());
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return GetAtomicValues().Aggregate(17, (hash, item) => hash * 23 + (item?.GetHashCode() ?? 0));
            }
        }

        public static bool operator ==(ValueObject left, ValueObject right)
        {
            if (ReferenceEquals(left, null))
            {
                return ReferenceEquals(right, null);
            }
            return left.Equals(right);
        }

        public static bool operator !=(ValueObject left, ValueObject right) => !(left == right);
    }
}
