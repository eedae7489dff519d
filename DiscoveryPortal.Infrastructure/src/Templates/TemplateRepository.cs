/*
 * Stores templates in the machine data store as records keyed by template id and type. Deleting a
 * template flags its record instead of removing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DiscoveryPortal.Infrastructure.Store;
using DiscoveryPortal.Templates;

// ReSharper disable once CheckNamespace
namespace DiscoveryPortal.Infrastructure.Templates
{
    internal class TemplateRepository : ITemplateRepository
    {
        private readonly IMachineDataStore dataStore;

        public TemplateRepository(IMachineDataStore dataStore) => this.dataStore = dataStore;

        public T Create<T>(T template) where T : Template
        {
            // The with expression copies the template with a fresh Guid id, so the caller's
            // instance keeps its old id and callers must use the returned value.
            var newTemplate = new TemplateRecord<T>
            {
                Template = template with { Id = new TemplateId(Guid.NewGuid()) }
            };

            dataStore.Store((TemplateDataStoreKey)newTemplate.Template, newTemplate);

            return newTemplate.Template;
        }

        public void Delete<T>(T template) where T : Template
        {
            // This is a soft delete: other fields of the stored record are kept, while its
            // template is replaced by the passed one and the record is flagged deleted.
            dataStore.Update<TemplateRecord<T>>(
                (TemplateDataStoreKey)template,
                t => t with { Template = template, IsDeleted = true });
        }

        public T Get<T>(TemplateId id, TemplateType type) where T : Template
        {
            var store = new TemplateDataStoreKey(id, type);

            var template = dataStore.Read<TemplateRecord<T>>(store);

            // Deleted and missing records both come back as default, so callers cannot tell them
            // apart.
            if (template?.IsDeleted == true)
                return default;

            return template is null
                ? default
                : template.Template;
        }

        public IReadOnlyCollection<T> GetAll<T>(TemplateType type) where T : Template
            => dataStore.GetCollection<TemplateRecord<T>>(TemplateDataStoreKey.GetCollection(type))
                .Select(k => k.Value)
                .Where(k => !k.IsDeleted)
                .Select(k => k.Template)
                .ToList();

        public void Update<T>(T template) where T : Template
        {
            var key = (TemplateDataStoreKey)template;

            // A fresh record replaces the stored one, so only the template, stamped with the
            // current UTC time, is carried into it.
            var templateRecord = new TemplateRecord<T>
            {
                Template = template with { LastMod = DateTime.UtcNow }
            };

            dataStore.Store(key, templateRecord);
        }
    }
}
