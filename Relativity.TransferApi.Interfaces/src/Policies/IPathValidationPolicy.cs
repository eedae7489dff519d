namespace Relativity.TransferApi.Interfaces.Policies
{
	using System.Threading.Tasks;
	using Relativity.TransferApi.Interfaces.Dto;

	/// <summary>
	/// Policy that is used to check of the item is valid and should be transferred.
	/// </summary>
	internal interface IPathValidationPolicy
	{
		/// <summary>
		/// Asynchronous policy that is executed each time the item is about to be transferred.
		/// </summary>
		/// <param name="transferItemReference">
		/// <see cref="IReadOnlyReference"/>.
		/// </param>
		/// <example>
		/// <![CDATA[
		/// Task ValidatePathAsync(IReadOnlyReference transferItemReference)
		/// {
		///		return !transferItemReference.AbsolutePath.Contains("someInvalidSymbol")
		///			? Task.CompletedTask
		///			: Task.FromException<ArgumentException>(
		///				new ArgumentException($"{transferItemReference.AbsolutePath} is invalid."))
		///				as Task;
		/// }
		/// ]]>
		/// </example>
		/// <returns>
		/// The task executed asynchronously.
		/// </returns>
		Task ValidatePathAsync(IReadOnlyReference transferItemReference);
	}
}
