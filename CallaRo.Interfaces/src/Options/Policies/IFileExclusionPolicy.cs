namespace CallaRo.Interfaces.Options.Policies
{
	using System.Threading.Tasks;

	/// <summary>
	/// A policy asked, for each file about to be transferred, whether the file is left out.
	/// </summary>
	public interface IFileExclusionPolicy
	{
		/// <summary>
		/// Tells whether the file is excluded from the transfer.
		/// </summary>
		/// <param name="fileReference">The file about to be transferred.</param>
		/// <returns><c>true</c> to leave the file out.</returns>
		Task<bool> ShouldExcludeAsync(IFileReference fileReference);
	}
}
