/*
 * Declares custom field kinds; Coalescing is the only member, with value zero.
 */
namespace DiscoveryPortal.Ixvaro.Fields
{
    public enum IxvaroCustomFieldType
    {
        Coalescing
    }
}
