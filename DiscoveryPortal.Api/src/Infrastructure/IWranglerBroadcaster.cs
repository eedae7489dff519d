/*
 * Contract for asynchronously announcing a batch of updated wrangler job definitions in one call.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using DiscoveryPortal.Domain.DataWrangling.Definitions;

namespace DiscoveryPortal.Api.Infrastructure;

internal interface IWranglerBroadcaster
{
  Task JobsUpdated(IEnumerable<WranglerBaseJobDefinition> jobDefinitions);
}
