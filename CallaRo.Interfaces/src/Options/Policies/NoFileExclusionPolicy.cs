namespace CallaRo.Interfaces.Options.Policies
{
	using System.Threading.Tasks;

	/// <summary>
	/// The default policy: no file is excluded.
	/// </summary>
	public sealed class NoFileExclusionPolicy : IFileExclusionPolicy
	{
		/// <inheritdoc />
		public Task<bool> ShouldExcludeAsync(IFileReference fileReference) => Task.FromResult(false);
	}
}
