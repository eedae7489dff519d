namespace Relativity.Import.V1.Builders.Documents
{
	/// <summary>
	/// Marks the last step of a nested builder chain: the settings it built are complete.
	/// </summary>
	public interface IFinalInnerBuilder
	{
	}
}
