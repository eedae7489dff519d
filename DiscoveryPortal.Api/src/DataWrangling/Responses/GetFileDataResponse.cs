/*
 * Pairs the files from a retrieval request with a success flag and status text. Create only
 * reorders its arguments into the positional constructor.
 */
using System.Collections.Generic;

using DiscoveryPortal.Domain.DataWrangling.DataObjects;

namespace DiscoveryPortal.Api.DataWrangling.Responses
{
  public sealed record GetFileDataResponse(bool Status, string StatusText, IEnumerable<WranglerFile> Files)
  {
    public static GetFileDataResponse Create(IEnumerable<WranglerFile> files, bool status, string statusText)
    {
      return new GetFileDataResponse(status, statusText, files);
    }
  }
}
