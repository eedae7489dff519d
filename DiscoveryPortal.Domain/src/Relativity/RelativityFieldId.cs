/*
 * Wraps an int Relativity field identifier as a value object, with implicit conversions both ways
 * so ints and field ids can stand in for each other.
 */
using DiscoveryPortal.Common;

namespace DiscoveryPortal.Domain.Relativity
{
    public class RelativityFieldId : IdentityValueObject<int>
    {
        public RelativityFieldId(int value) : base(value)
        {
        }

        public static implicit operator int(RelativityFieldId id) => id.value;
        public static implicit operator RelativityFieldId(int id) => new RelativityFieldId(id);
    }
}
