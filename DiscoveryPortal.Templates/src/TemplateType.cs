/*
 * Names the two template kinds that repository Get and GetAll lookups take.
 */
namespace DiscoveryPortal.Templates
{
	public enum TemplateType
	{
		ExploreToRelativityFieldMapping,
		IxvaroToRelativityConfigurationSettings
	}
}
