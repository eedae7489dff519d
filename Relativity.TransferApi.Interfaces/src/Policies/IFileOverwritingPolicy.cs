namespace Relativity.TransferApi.Interfaces.Policies
{
	using System.Threading.Tasks;
	using Relativity.TransferApi.Interfaces.Dto;

	/// <summary>
	/// Policy that controls whether file should be overwritten.
	/// </summary>
	public interface IFileOverwritingPolicy
	{
		/// <summary>
		/// Asynchronous policy that is executed each time the item is about to be overwritten.
		/// </summary>
		/// <param name="sourceItemReference">
		/// <see cref="IReadOnlyReference"/>.
		/// </param>
		/// <param name="destinationItemReference">
		/// <see cref="IReadOnlyReference"/>.
		/// </param>
		/// <example>
		/// <![CDATA[
		/// Task<bool> ShouldOverwriteAsync(
		///		IReadOnlyReference sourceItemReference, IReadOnlyReference destinationItemReference)
		/// {
		///		return sourceItemReference.CustomProperties.TryGetValue("someKey1", out string someValue1)
		///				&& (bool.TryParse(someValue1, out bool result1) ? result1 : false)
		///				&& sourceItemReference.CustomProperties.TryGetValue("someKey2", out string someValue2)
		///				&& (bool.TryParse(someValue2, out bool result2) ? result2 : false);
		/// }
		/// ]]>
		/// </example>
		/// <returns>
		/// <see cref="bool"/> that indicates whether file should be overwritten.
		/// </returns>
		Task<bool> ShouldOverwriteAsync(IReadOnlyReference sourceItemReference, IReadOnlyReference destinationItemReference);
	}
}
