namespace Relativity.TransferApi.Interfaces.Policies
{
	using System.Diagnostics.CodeAnalysis;
	using System.Threading.Tasks;
	using Relativity.TransferApi.Interfaces.Dto;

	/// <summary>
	/// An interface of a policy that is used, the item should be excluded from the transfer.
	/// </summary>
	[SuppressMessage("Naming", "CA1711:************", Justification = "Interface, not collection")]
	public interface IFileExclusionPolicy
	{
		/// <summary>
		/// Asynchronous policy that is executed each time the item is about to be transferred.
		/// </summary>
		/// <param name="sourceItemReference">
		/// <see cref="IReadOnlyReference"/>.
		/// </param>
		/// <example>
		/// <![CDATA[
		/// Task<bool> ShouldExcludeAsync(IReadOnlyReference sourceItemReference)
		/// {
		///		 return sourceItemReference.CustomProperties.TryGetValue("someKey", out string someValue)
		///				&& (bool.TryParse(someValue, out bool result) ? result : false);
		/// }
		/// ]]>
		/// </example>
		/// <returns>
		/// <see cref="bool"/> that indicates whether item should be excluded.
		/// </returns>
		Task<bool> ShouldExcludeAsync(IReadOnlyReference sourceItemReference);
	}
}
