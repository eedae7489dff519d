/*
 * Builds an API record from a domain PstState. It deconstructs the state into its status and
 * status text and passes both to the constructor.
 */
using DiscoveryPortal.Domain.DataWrangling;
using DiscoveryPortal.Domain.DataWrangling.States;

namespace DiscoveryPortal.Api.DataWrangling.Responses
{
  public sealed record PstStateResponse(PstStatus status, string StatusText)
  {
    public static PstStateResponse Create(PstState state)
    {
      var (status, statusText) = state;
      return new PstStateResponse(status, statusText);
    }
  }
}
