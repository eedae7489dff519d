/*
 * Plain request holding an explore case Guid, an integer export id and a Relativity workspace id.
 */
using System;

namespace DiscoveryPortal.Api.Jobs.Relativity
{
	public sealed class GetRelativityConfigurationRequest
	{
		public Guid ExploreCaseId { get; set; }

		public int ExploreExportId { get; set; }

		public int RelativityWorkspaceId { get; set; }
	}
}
