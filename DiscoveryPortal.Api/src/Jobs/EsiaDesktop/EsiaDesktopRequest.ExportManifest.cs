/*
 * Holds the fields of an ESIA export-manifest desktop request, each settable only at
 * initialization, and maps them into an EsiaDesktopConfiguration for queuing.
 */
using DiscoveryPortal.Domain.TimeZones;
using DiscoveryPortal.Jobs.EsiaDesktop;

namespace DiscoveryPortal.Api.Jobs.EsiaDesktop;

public class EsiaDesktopRequest
{
	public string? EsiaExportManifestUrl
	{
		get;
		init;
	}

	public int? EsiaExportId
	{
		get;
		init;
	}

	public int EsiaProjectId
	{
		get;
		init;
	}

	public string? EsiaProjectName
	{
		get;
		init;
	}

	public string? Notes
	{
		get;
		init;
	}

	public string? SourcePath
	{
		get;
		init;
	}

	public bool SourceIsAnArchive
	{
		get;
		init;
	}

	public string? TimeZone
	{
		get;
		init;
	}

	public string? UploadName
	{
		get;
		init;
	}

	/// <summary>
	/// A missing EsiaExportId becomes 0 through GetValueOrDefault, so null and 0 map alike;
	/// TimeZone is cast to TimeZoneId before the manager resolves it, and every other value is
	/// copied across as is.
	/// </summary>
	public EsiaDesktopConfiguration ToApi(TimeZoneManager timeZoneManager)
	{
		return new EsiaDesktopConfiguration
		{
			EsiaExportId = this.EsiaExportId.GetValueOrDefault(),
			EsiaProjectId = this.EsiaProjectId,
			Notes = this.Notes,
			SourcePath = this.SourcePath,
			TimeZone = timeZoneManager.GetTimeZoneFromId((TimeZoneId)this.TimeZone),
			UploadName = this.UploadName,
			SourceIsAnArchive = this.SourceIsAnArchive,
			EsiaExportManifestUrl = this.EsiaExportManifestUrl,
			EsiaProjectName = this.EsiaProjectName
		};
	}
}
