namespace Relativity.TransferApi.Interfaces.Policies
{
	using System.Diagnostics.CodeAnalysis;
	using System.Threading.Tasks;
	using Relativity.TransferApi.Interfaces.Dto;

	/// <summary>
	/// Callback that is called when item is processed and item's metadata can be applied.
	/// </summary>
	public interface ICustomAttributesPolicy
	{
		/// <summary>
		/// The asynchronous callback that is triggered when the transfer API has successfully
		/// processed an item.
		/// </summary>
		/// <param name="sourceItemReference">
		/// <see cref="IReadOnlyReference"/>.
		/// </param>
		/// <param name="destinationItemReference">
		/// <see cref="IReadWriteReference"/>.
		/// </param>
		/// <example>
		/// <![CDATA[
		/// var serializedData = JsonSerializer.Serialize(
		///	new
		///	{
		///		someDateTimeValue = DateTime.UtcNow,
		///		someStringValue = Guid.NewGuid().ToString()
		///	});
		///
		/// destinationItemReference.CustomProperties[nameof(serializedData)] = serializedData;
		/// ]]>
		/// </example>
		/// <returns>
		/// The task executed asynchronously.
		/// </returns>
		Task SetAttributesCallbackAsync(IReadOnlyReference sourceItemReference, IReadWriteReference destinationItemReference);
	}
}
