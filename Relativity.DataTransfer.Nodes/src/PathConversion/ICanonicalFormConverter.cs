/*
 * Contract turning a raw path string into its canonical form.
 */
namespace Relativity.DataTransfer.Nodes.PathConversion
{
	public interface ICanonicalFormConverter
	{
		string Convert(string rawPath);
	}
}
