/*
 * Defines a response wrapper around one RelativityConfiguration and an extension that copies a
 * RelativityJobConfiguration's three mode fields into one. It is the inverse of
 * RelativityConfiguration.ToApi, so both mappings must list the same fields.
 */
using DiscoveryPortal.Domain.Relativity;
using DiscoveryPortal.Jobs.Relativity;
using VELMELIA.Logging;
using Microsoft.Extensions.DependencyInjection;
using System.Web.Http;

namespace DiscoveryPortal.Api.Jobs.Relativity
{
	internal sealed class GetRelativityConfigurationResponse
	{
		public RelativityConfiguration Configuration { get; set; }
	}

	internal static class Extensions
	{
		/// <summary>
		/// Reads configuration's members directly, so a null argument throws here rather than
		/// yielding an empty result.
		/// </summary>
		public static RelativityConfiguration ToApi(this RelativityJobConfiguration configuration)
		{
			return new RelativityConfiguration
			{
				ErrorRecoveryMode = configuration.ErrorRecoveryMode,
				NativeFileMode = configuration.NativeFileMode,
				OverwriteMode = configuration.OverwriteMode
			};
		}
	}
}
