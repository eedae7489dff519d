/*
 * Holds default column, newline and quote delimiter values as integers.
 */
namespace DiscoveryPortal.Api.LoadFiles;

internal sealed class DefaultDelimitersResponse
{
    public int Column { get; set; }
    public int Newline { get; set; }
    public int Quote { get; set; }
}
