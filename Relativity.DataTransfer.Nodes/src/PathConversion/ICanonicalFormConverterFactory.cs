/*
 * Contract choosing a canonical form converter suited to a given path.
 */
namespace Relativity.DataTransfer.Nodes.PathConversion
{
	public interface ICanonicalFormConverterFactory
	{
		ICanonicalFormConverter Create(string path);
	}
}
