/*
 * Holds the body of an ESIA-to-Review job request as init-only properties and maps it into an
 * EsiaToReviewConfiguration, converting the nested ReviewProject with its own ToApi and resolving
 * the time zone string through a TimeZoneManager.
 */
using DiscoveryPortal.Domain.TimeZones;
using DiscoveryPortal.Jobs.EsiaToReview;
using DiscoveryPortal.Api.Controllers;

namespace DiscoveryPortal.Api.Jobs.EsiaToReview;

public sealed record EsiaToReviewRequest
{
	public string EsiaExportManifestUrl
	{
		get;
		init;
	}

	public int EsiaExportId
	{
		get;
		init;
	}

	public int EsiaProjectId
	{
		get;
		init;
	}

	public string EsiaProjectName
	{
		get;
		init;
	}

	public int EsiaRecordCount
	{
		get;
		init;
	}

	public string Notes
	{
		get;
		init;
	}

	public ReviewProject Project
	{
		get;
		init;
	}

	public string TimeZone
	{
		get;
		init;
	}

	public string UploadName
	{
		get;
		init;
	}

	/// <summary>
	/// Project is dereferenced directly, so a request without a project throws
	/// NullReferenceException here, which the calling controller turns into a 400; the other values
	/// are copied unchanged.
	/// </summary>
	public EsiaToReviewConfiguration ToApi(TimeZoneManager timeZoneManager)
	{
		return new EsiaToReviewConfiguration
		{
			Project = this.Project.ToApi(),
			TimeZone = timeZoneManager.GetTimeZoneFromId((TimeZoneId)this.TimeZone),
			UploadName = this.UploadName,
			Notes = this.Notes,
			EsiaExportId = this.EsiaExportId,
			EsiaProjectId = this.EsiaProjectId,
			EsiaRecordCount = this.EsiaRecordCount,
			EsiaProjectName = this.EsiaProjectName,
			EsiaExportManifestUrl = this.EsiaExportManifestUrl
		};
	}
}
