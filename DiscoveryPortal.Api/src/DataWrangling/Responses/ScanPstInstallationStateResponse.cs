using DiscoveryPortal.Domain.DataWrangling;
using DiscoveryPortal.Domain.DataWrangling.States;

namespace DiscoveryPortal.Api.DataWrangling.Responses
{
	/// <summary>
	/// Defines a response resource for scan PST installation state.
	/// </summary>
	/// <param name="Status">Status of the installation.</param>
	/// <param name="StatusText">Status text description.</param>
	public sealed record ScanPstInstallationStateResponse(
		ScanPstInstallationStatus Status,
		string StatusText
	)
	{
		/// <summary>
		/// Create a new response from state.
		/// </summary>
		/// <param name="state">State to pull data from.</param>
		/// <returns>New response from <paramref name="state"/>.</returns>
		public static ScanPstInstallationStateResponse Create(ScanPstInstallationState state)
		{
			(ScanPstInstallationStatus status, string statusText) = state;
			// The state is split through its deconstructor, so the order of its parts must stay
			// status then text, or the two values land in the wrong places.
			return new(status, statusText);
		}
	}
}
