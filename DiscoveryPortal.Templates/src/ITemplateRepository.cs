/*
 * Declares generic create, read, update and delete operations on Template subtypes; single reads
 * take a TemplateId plus a TemplateType, and GetAll returns every template of one type.
 */
namespace DiscoveryPortal.Templates
{
	public interface ITemplateRepository
	{
		T Create<T>(T template) where T : Template;
		void Delete<T>(T template) where T : Template;
		T Get<T>(TemplateId id, TemplateType type) where T : Template;
		System.Collections.Generic.IReadOnlyCollection<T> GetAll<T>(TemplateType type) where T : Template;
		void Update<T>(T template) where T : Template;
	}
}
