using System.Text;

namespace DiscoveryPortal.Common
{
    /// <summary>
    /// A record that wraps one value, so a plain value gets its own type; equality follows the
    /// wrapped value. Derived records expose it through their own conversions.
    /// </summary>
    public abstract record ValueRecord<T>
    {
        protected readonly T value;

        protected ValueRecord(T value)
        {
            this.value = value;
        }

        /// <summary>
        /// The wrapped value, for the JSON converters of this assembly.
        /// </summary>
        internal T Value => value;

        protected virtual bool PrintMembers(StringBuilder builder)
        {
            builder.Append("Value = ").Append(value);
            return true;
        }
    }
}
