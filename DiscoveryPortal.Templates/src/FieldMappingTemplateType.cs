/*
 * Names three kinds of field mapping template: last used, exported and managed.
 */
namespace DiscoveryPortal.Templates
{
	public enum FieldMappingTemplateType
	{
		LastUsed,
		Exported,
		Managed
	}
}
