/*
 * Outcome of a license check; CanUse is true only when Status equals Valid.
 */
namespace DiscoveryPortal.Domain.Licensing
{
	public sealed record LicenseTestResult
	{
		public bool CanUse => Status.Equals(LicenseStatus.Valid);

		public LicenseStatus Status { get; init; }

		public string Message { get; init; }
	}
}
