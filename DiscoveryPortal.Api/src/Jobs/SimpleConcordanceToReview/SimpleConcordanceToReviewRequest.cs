/*
 * Builds a load-ready review upload configuration from a web request. ToApi resolves the time zone
 * id through the supplied TimeZoneManager, converts the project and wraps the data directory as
 * the single native source.
 */
using DiscoveryPortal.Api.Controllers;
using DiscoveryPortal.Api.Infrastructure;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.TimeZones;
using DiscoveryPortal.Jobs.Review.Configuration;
using VELMELIA.Logging;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Web.Http;

namespace DiscoveryPortal.Api.Jobs.SimpleConcordanceToReview
{
	public sealed record SimpleConcordanceToReviewRequest
	{
		public string DataDirectory { get; init; }

		public string Notes { get; init; }

		public ReviewProject Project { get; init; }

		public int? ProjectId { get; init; }

		public string TimeZone { get; init; }

		public string UploadName { get; init; }

		internal SimpleConcordanceToReviewConfiguration ToApi(TimeZoneManager timeZoneManager)
		{
			// NativeGroups receives exactly one group, named from DataDirectory's DirectoryPath
			// name and holding that same directory. UploadType is fixed to LoadReady regardless of
			// the request.
			SimpleConcordanceToReviewConfiguration configuration = new SimpleConcordanceToReviewConfiguration
			{
				Notes = Notes,
				Project = Project.ToApi(),
				TimeZone = timeZoneManager.GetTimeZoneFromId(TimeZone),
				UploadType = ReviewUploadType.LoadReady,
				UploadName = UploadName,

				NativeGroups =
				[
					new DiscoveryPortal.Domain.Native.DirectoryGroup(
						new DiscoveryPortal.Domain.Native.FileGroupName(new Common.DirectoryPath(DataDirectory).Name),
						[new DiscoveryPortal.Domain.Native.NativeDirectory(DataDirectory)])
				]
			};

			return configuration;
		}
	}
}
