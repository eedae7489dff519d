/*
 * Pairs the PST folder listing from a retrieval request with a success flag and status text.
 * Create takes the folders first and passes them last to the positional constructor.
 */
using System.Collections.Generic;

using DiscoveryPortal.Domain.DataWrangling.DataObjects;

namespace DiscoveryPortal.Api.DataWrangling.Responses
{
  public sealed record GetPstFoldersDataResponse(bool Status, string StatusText, IEnumerable<WranglerPstFolder> Folders)
  {
    public static GetPstFoldersDataResponse Create(
      IEnumerable<WranglerPstFolder> folders, bool status, string statusText)
    {
      return new GetPstFoldersDataResponse(status, statusText, folders);
    }
  }
}
