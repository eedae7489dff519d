using System.Collections.Generic;

namespace DiscoveryPortal.Common
{
    /// <summary>
    /// A value object that is one identity value (an id); it compares and prints as that value.
    /// </summary>
    public abstract class IdentityValueObject<T> : ValueObject
    {
        protected readonly T value;

        protected IdentityValueObject(T value)
        {
            this.value = value;
        }

        /// <summary>
        /// The wrapped value, for the JSON converters of this assembly.
        /// </summary>
        internal T Value => value;

        protected override IEnumerable<object> GetAtomicValues()
        {
            yield return value;
        }

        public override string ToString() => value?.ToString();
    }
}
