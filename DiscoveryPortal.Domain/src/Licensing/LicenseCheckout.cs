/*
 * Holds a license type and an Id generated by the parameterless constructor.
 */
using System;

namespace DiscoveryPortal.Domain.Licensing
{
	public sealed record LicenseCheckout
	{
		public Guid Id { get; }

		public LicenseType Type { get; init; }

		public LicenseCheckout() => Id = Guid.NewGuid();
	}
}
