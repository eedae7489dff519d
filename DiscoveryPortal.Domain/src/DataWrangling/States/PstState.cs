/*
 * Pairs a PST file's status with text that describes it.
 */
namespace DiscoveryPortal.Domain.DataWrangling.States
{
    public sealed record PstState(PstStatus Status, string StatusText);
}
