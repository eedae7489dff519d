/*
 * Base manager that forwards create, delete and update to a template repository. Each subclass
 * implements Get and GetAll, which can call the protected overloads with its TemplateType.
 */
using System.Collections.Generic;

namespace DiscoveryPortal.Templates
{
    public abstract class TemplateManager<T> where T : Template
    {
        private readonly ITemplateRepository templateRepository;

        public TemplateManager(ITemplateRepository templateRepository)
        {
            this.templateRepository = templateRepository;
        }

        public T Create(T template)
        {
            return templateRepository.Create(template);
        }

        public void Delete(T template)
        {
            templateRepository.Delete(template);
        }

        public abstract T Get(TemplateId id);

        public abstract IReadOnlyCollection<T> GetAll();

        public void Update(T template)
        {
            // The with expression on the base type copies the actual derived record, so the cast
            // back to T holds. The caller's instance keeps its old LastMod.
            var toUpdate = (T)((Template)template with { LastMod = System.DateTime.UtcNow });
            templateRepository.Update(toUpdate);
        }

        protected T Get(TemplateId id, TemplateType type)
        {
            return templateRepository.Get<T>(id, type);
        }

        protected IReadOnlyCollection<T> GetAll(TemplateType type)
        {
            return templateRepository.GetAll<T>(type);
        }
    }
}
