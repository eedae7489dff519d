/*
 * Processing engine choices; no member has value 0, so the default value is undefined.
 */
namespace IXVARO.IxvaroInterop
{
	public enum IxvaroProcessingEngine
	{
		EdLoader = 1,
		TurboImport = 2
	}
}
