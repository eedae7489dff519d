/*
 * Manages saved mapping templates that pair fields of an Ixvaro case with fields of a Relativity
 * workspace, together with a transfer configuration, on top of the generic TemplateManager
 * storage. A template is either an exported one, created by name, or a per-workspace last-used
 * one, which SaveLastUsedTemplate creates or updates. When a template is handed out by ID or read
 * from text, its mappings are rebuilt from the current field lists of both repositories, so stale
 * or deleted fields drop out. Reading a template file first reconciles its custom fields with the
 * case, possibly creating new ones. It then either refreshes the mappings for the same workspace
 * or rematches targets by name for another workspace. Each public method logs its elapsed time in
 * a finally block, including when it throws.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using DiscoveryPortal.Common;
using DiscoveryPortal.Domain.Fields;
using DiscoveryPortal.Domain.Relativity;
using DiscoveryPortal.Jobs.IxvaroToRelativityOne;
using DiscoveryPortal.Jobs.IxvaroToRelativity;
using DiscoveryPortal.Ixvaro;
using DiscoveryPortal.Ixvaro.Fields;
using VELMELIA.Logging;

namespace DiscoveryPortal.Templates.IxvaroToRelativity
{
    public sealed class IxvaroToRelativityOneConfigurationSettingsTemplateManager : TemplateManager<IxvaroToRelativityOneConfigurationSettingsTemplate>
    {
        /// <summary>
        /// The template repository goes both to the base class, which stores and loads templates,
        /// and to a field here, which parses and writes template files.
        /// </summary>
        public IxvaroToRelativityOneConfigurationSettingsTemplateManager(
            IIxvaroToRelativityOneTemplateRepository templateRepository,
            IRelativityOneRepository relativityOneRepository,
            IIxvaroRepository ixvaroRepository)
            : base(templateRepository)
        {
            relativityRepository = relativityOneRepository;
            this.ixvaroRepository = ixvaroRepository;
            this.templateRepository = templateRepository;
        }

        /// <summary>
        /// Builds an exported template named by the caller and resolves the given mappings against
        /// the current fields of the workspace and case. It stores the template through the base
        /// Create and returns that call's result. A null mapping collection stays null on the
        /// template.
        /// </summary>
        public IxvaroToRelativityOneConfigurationSettingsTemplate Create(string name, RelativityWorkspaceId workspaceId, IxvaroCaseId ixvaroCaseId, IReadOnlyCollection<IxvaroToRelativityFieldMapping> fieldMappings, IxvaroRelativityOneConfiguration ixvaroToRelativityConfiguration)
        {
            // The stopwatch is read in finally, so the debug log gets the elapsed time whether the
            // call returns or throws; every public method here repeats this pattern.
            Stopwatch stopwatch = Stopwatch.StartNew();
            try
            {
                IxvaroToRelativityOneConfigurationSettingsTemplate template = IxvaroToRelativityOneConfigurationSettingsTemplate.CreateExported(name, workspaceId, ixvaroCaseId) with
                {
                    FieldMappings = GetFieldMappings(workspaceId, ixvaroCaseId, fieldMappings),
                    IxvaroToRelativityConfiguration = ixvaroToRelativityConfiguration
                };
                return Create(template);
            }
            finally
            {
                Log.Debug($"IxvaroToRelativityOneConfigurationSettingsTemplateManager.Create() completed for name '{name}', Relativity workspace ID '{workspaceId}', and IXVARO case ID '{ixvaroCaseId}' in {stopwatch.ElapsedMilliseconds}ms.");
            }
        }

        /// <summary>
        /// Loads by ID, restricted to the configuration-settings template type, then returns a copy
        /// whose mappings are rebuilt by RefreshFields. That step queries both repositories on
        /// every call and drops mappings whose fields no longer exist.
        /// </summary>
        public override IxvaroToRelativityOneConfigurationSettingsTemplate Get(TemplateId templateId)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            try
            {
                IxvaroToRelativityOneConfigurationSettingsTemplate template = Get(templateId, TemplateType.IxvaroToRelativityConfigurationSettings);
                return template with { FieldMappings = RefreshFields(template.FieldMappings, template.WorkspaceId, template.IxvaroCaseId) };
            }
            finally
            {
                Log.Debug($"IxvaroToRelativityOneConfigurationSettingsTemplateManager.Get() completed for templateId '{templateId}' in {stopwatch.ElapsedMilliseconds}ms.");
            }
        }

        /// <summary>
        /// Unlike Get, the templates returned here keep their stored mappings without a refresh;
        /// the private finders filter this list and refresh only the one they pick.
        /// </summary>
        public override IReadOnlyCollection<IxvaroToRelativityOneConfigurationSettingsTemplate> GetAll()
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            try
            {
                return GetAll(TemplateType.IxvaroToRelativityConfigurationSettings);
            }
            finally
            {
                Log.Debug($"IxvaroToRelativityOneConfigurationSettingsTemplateManager.GetAll() completed in {stopwatch.ElapsedMilliseconds}ms.");
            }
        }

        /// <summary>
        /// Returns the newest last-used template for this workspace and case with refreshed
        /// mappings, or null when there is none.
        /// </summary>
        public IxvaroToRelativityOneConfigurationSettingsTemplate GetLastUsedForWorkspace(RelativityWorkspaceId workspaceId, IxvaroCaseId ixvaroCaseId)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            try
            {
                IxvaroToRelativityOneConfigurationSettingsTemplate template = FindTemplateForWorkspaceAndCase(workspaceId, ixvaroCaseId);
                if (template != null)
                {
                    return template;
                }

                return null;
            }
            finally
            {
                Log.Debug($"IxvaroToRelativityOneConfigurationSettingsTemplateManager.GetLastUsedForWorkspace() completed for workspaceI {workspaceId} and ixvaroCaseId '{ixvaroCaseId}' in {stopwatch.ElapsedMilliseconds}ms.");
            }
        }

        /// <summary>
        /// Reads the whole file as UTF-8 and hands the text to ReadFromText, so the same
        /// reconciliation and remapping apply.
        /// </summary>
        public IxvaroToRelativityOneConfigurationSettingsTemplate ReadFromFile(RelativityWorkspaceId workspaceId, IxvaroCaseId ixvaroCaseId, string filename)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            try
            {
                FilePath file = new FilePath(filename);
                string text = file.ReadAllText(Encoding.UTF8);
                return ReadFromText(workspaceId, ixvaroCaseId, text);
            }
            finally
            {
                Log.Debug($"IxvaroToRelativityOneConfigurationSettingsTemplateManager.ReadFromFile() completed for workspaceI {workspaceId}, ixvaroCaseId '{ixvaroCaseId}', and filename '{filename}' in {stopwatch.ElapsedMilliseconds}ms.");
            }
        }

        /// <summary>
        /// Parses template text, reconciles its custom fields with the case and adapts its mappings
        /// to the target workspace. Returns null when the repository yields no template.
        /// </summary>
        public IxvaroToRelativityOneConfigurationSettingsTemplate ReadFromText(RelativityWorkspaceId workspaceId, IxvaroCaseId ixvaroCaseId, string content)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            try
            {
                IxvaroToRelativityOneConfigurationSettingsTemplateFile template = templateRepository.ReadFromText(content);
                if (template == null)
                {
                    return null;
                }
                // This runs before either mapping branch so that mapping source IDs already point
                // at the case's field IDs. It can create custom fields in the case even if the
                // caller discards the result.
                template = UpdateIxvaroCustomFields(template, ixvaroCaseId);
                // Same workspace: target field IDs are still meaningful, so stale mappings are
                // just dropped. Another workspace: the stored IDs belong elsewhere, so targets are
                // rematched by name.
                if (template.WorkspaceId == workspaceId)
                {
                    return template with { FieldMappings = RefreshFields(template.FieldMappings, workspaceId, ixvaroCaseId) };
                }
                return MapUnrelatedFields(workspaceId, ixvaroCaseId, template);
            }
            finally
            {
                Log.Debug($"IxvaroToRelativityOneConfigurationSettingsTemplateManager.ReadFromText() completed for workspaceId {workspaceId} and ixvaroCaseId '{ixvaroCaseId}' in {stopwatch.ElapsedMilliseconds}ms.");
            }
        }

        /// <summary>
        /// Stores the mappings and configuration as the last-used template for the workspace and
        /// case, creating it on first save. Returns the mappings as resolved against the current
        /// fields.
        /// </summary>
        public IReadOnlyCollection<IxvaroToRelativityFieldMapping> SaveLastUsedTemplate(RelativityWorkspaceId workspaceId, IxvaroCaseId ixvaroCaseId, IEnumerable<IxvaroToRelativityFieldMapping> fieldMappings, IxvaroRelativityOneConfiguration ixvaroRelativityConfiguration)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            try
            {
                // A null collection is rejected here because GetFieldMappings would otherwise turn
                // it into a null mapping list on the stored template.
                if (fieldMappings == null)
                {
                    throw new ArgumentException($"{nameof(fieldMappings)} is required and must not be null");
                }

                IxvaroToRelativityOneConfigurationSettingsTemplate template = FindTemplateForWorkspaceAndCase(workspaceId, ixvaroCaseId);
                if (template == null)
                {
                    // First save for this workspace and case: the mappings returned are those on
                    // the template that the base Create returns.
                    return CreateWorkspaceTemplate(workspaceId, ixvaroCaseId, fieldMappings, ixvaroRelativityConfiguration).FieldMappings;
                }

                // Mapping IDs are resolved to current field objects before updating. This resolved
                // list, not the refreshed list from the search, replaces the stored mappings and
                // is returned.
                IReadOnlyCollection<IxvaroToRelativityFieldMapping> exportMap = GetFieldMappings(workspaceId, ixvaroCaseId, fieldMappings);
                // IxvaroCaseId is set again here even though the search matched on it, so the stored
                // record keeps the case it was saved for.
                Update(template with { FieldMappings = exportMap, IxvaroToRelativityConfiguration = ixvaroRelativityConfiguration, IxvaroCaseId = ixvaroCaseId});
                return exportMap;
            }
            finally
            {
                Log.Debug($"IxvaroToRelativityOneConfigurationSettingsTemplateManager.SaveLastUsedTemplate() completed for workspaceId {workspaceId} and ixvaroCaseId '{ixvaroCaseId}' in {stopwatch.ElapsedMilliseconds}ms.");
            }
        }

        /// <summary>
        /// Writes the template together with the case's current custom field definitions, so
        /// reading the file into another case can match them by ID or name or recreate them.
        /// </summary>
        public void WriteToFile(FilePath filename, IxvaroToRelativityOneConfigurationSettingsTemplate template)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            try
            {
                // Every field whose Type is Custom must be an IxvaroCustomField, or Cast throws
                // while the list is built.
                IReadOnlyCollection<IxvaroCustomField> customFields = ixvaroRepository.GetFields(template.IxvaroCaseId)
                                                                                .Where(f => f.Type == FieldType.Custom)
                                                                                .Cast<IxvaroCustomField>()
                                                                                .ToList();
                templateRepository.WriteToFile(filename, IxvaroToRelativityOneConfigurationSettingsTemplateFile.Create(template, customFields));
            }
            finally
            {
                Log.Debug($"IxvaroToRelativityOneConfigurationSettingsTemplateManager.WriteToFile() completed for filename '{filename.FullPath}' in {stopwatch.ElapsedMilliseconds}ms.");
            }
        }

        /// <summary>
        /// Creates a last-used template, as opposed to the named exported one from the public
        /// Create, with mappings resolved against the current fields.
        /// </summary>
        private IxvaroToRelativityOneConfigurationSettingsTemplate CreateWorkspaceTemplate(RelativityWorkspaceId workspaceId, IxvaroCaseId ixvaroCaseId, IEnumerable<IxvaroToRelativityFieldMapping> fieldMappings, IxvaroRelativityOneConfiguration ixvaroToRelativityConfiguration)
        {
            IxvaroToRelativityOneConfigurationSettingsTemplate template = IxvaroToRelativityOneConfigurationSettingsTemplate.CreateLastUsed(workspaceId, ixvaroCaseId) with
            {
                FieldMappings = GetFieldMappings(workspaceId, ixvaroCaseId, fieldMappings),
                IxvaroToRelativityConfiguration = ixvaroToRelativityConfiguration
            };
            return Create(template);
        }

        /// <summary>
        /// Picks the newest last-used template for the workspace regardless of case, ordering by
        /// LastMod descending before taking the first. Returns null when none exists; mappings are
        /// not refreshed.
        /// </summary>
        private IxvaroToRelativityOneConfigurationSettingsTemplate FindMostRecentForWorkspace(RelativityWorkspaceId workspaceId)
        {
            if (GetAll().Where(t => t.WorkspaceId == workspaceId)
                        .Where(t => t.FieldMappingTemplateType == FieldMappingTemplateType.LastUsed)
                        .TryGetFirst(l => l.OrderByDescending(t => t.LastMod), out IxvaroToRelativityOneConfigurationSettingsTemplate json))
            {
                return json;
            }
            return null;
        }

        /// <summary>
        /// Filters the workspace's last-used templates, then takes the newest one with a matching
        /// case ID, ordering by LastMod descending, and refreshes its mappings.
        /// </summary>
        private IxvaroToRelativityOneConfigurationSettingsTemplate FindTemplateForWorkspaceAndCase(RelativityWorkspaceId workspaceId, IxvaroCaseId ixvaroCaseId)
        {
            IEnumerable<IxvaroToRelativityOneConfigurationSettingsTemplate> templates = GetAll().Where(t => t.WorkspaceId == workspaceId)
                                                                                         .Where(t => t.FieldMappingTemplateType == FieldMappingTemplateType.LastUsed);

            // No last-used template for the workspace returns null here. Templates that exist only
            // for other cases also end in null below.
            if (templates.Any() == false)
            {
                return null;
            }

            if (templates.TryGetFirst(t => t.IxvaroCaseId == ixvaroCaseId,
                                      l => l.OrderByDescending(t => t.LastMod),
                                      out IxvaroToRelativityOneConfigurationSettingsTemplate template))
            {
                return template with { FieldMappings = RefreshFields(template.FieldMappings, workspaceId, ixvaroCaseId)};
            }

            return null;
        }

        /// <summary>
        /// Turns incoming mappings, which may carry only IDs, into mappings that hold the current
        /// field objects from both repositories. Each mapping needs a non-null Source, whose Id is
        /// read. Both field lists are keyed by ID, so a repository returning a duplicate ID makes
        /// ToDictionary throw.
        /// </summary>
        private IReadOnlyCollection<IxvaroToRelativityFieldMapping> GetFieldMappings(RelativityWorkspaceId workspaceId, IxvaroCaseId ixvaroCaseId, IEnumerable<IxvaroToRelativityFieldMapping> fieldMappings)
        {
            if (fieldMappings == null)
            {
                return null;
            }
            var relativityFields = relativityRepository.GetFields(workspaceId).ToDictionary(f => f.Id, f => f);
            var ixvaroFields = ixvaroRepository.GetFields(ixvaroCaseId).ToDictionary(f => f.Id, f => f);
            // Mappings keep their input order. Unknown IDs become null Source or Target, and a
            // null Target on the input stays null.
            return fieldMappings.Select(f => new IxvaroToRelativityFieldMapping
                                {
                                    Source = GetIxvaroField(ixvaroFields, f.Source.Id),
                                    Target = f.Target == null ? null : GetRelativityField(relativityFields, f.Target.Id)
                                })
                                .ToList();
        }
        
        /// <summary>
        /// Returns the case field with that ID, or null when it is missing, so a lookup miss does
        /// not throw.
        /// </summary>
        private IxvaroField GetIxvaroField(IDictionary<IxvaroFieldId, IxvaroField> fields, IxvaroFieldId id)
        {
            if (fields.TryGetValue(id, out IxvaroField value))
            {
                return value;
            }
            return null;
        }

        /// <summary>
        /// Same lookup as GetIxvaroField but for workspace fields: the matching field, or null.
        /// </summary>
        private RelativityField GetRelativityField(IDictionary<RelativityFieldId, RelativityField> relativityFields, RelativityFieldId id)
        {
            if (relativityFields.TryGetValue(id, out RelativityField value))
            {
                return value;
            }
            return null;
        }

        /// <summary>
        /// Finds a workspace field for a target name taken from another workspace; null or blank
        /// names give null. A case-insensitive exact match wins. Otherwise the matcher sees every
        /// remaining field, and its ClosestField is accepted only when LastSimilarity reaches 0.85.
        /// A field chosen that way stays in the list.
        /// </summary>
        private RelativityField GetUnMappedRelativityFieldDefinition(List<RelativityField> relativityFields, string fieldName)
        {
            if (string.IsNullOrWhiteSpace(fieldName))
            {
                return null;
            }
            RelativityField exact = relativityFields.FirstOrDefault(f => f.Name.Equals(fieldName, StringComparison.OrdinalIgnoreCase));
            if (exact != null)
            {
                // The list is shared by all mappings of one MapUnrelatedFields call, so removing
                // the exact match stops later mappings from claiming the same field.
                relativityFields.Remove(exact);
                return exact;
            }
            var closestMatch = new LevenshteinMatcher(fieldName);
            foreach (RelativityField field in relativityFields)
            {
                closestMatch.Match(field);
            }
            if (closestMatch.LastSimilarity >= 0.85)
            {
                return closestMatch.ClosestField;
            }
            return null;
        }

        /// <summary>
        /// Rebuilds a template's mappings for a workspace other than the one it was saved for. The
        /// first mapping always pairs the first identifier field of the case with the first
        /// identifier field of the workspace. Both must exist, since their Id is read directly.
        /// </summary>
        private IxvaroToRelativityOneConfigurationSettingsTemplate MapUnrelatedFields(RelativityWorkspaceId workspaceId, IxvaroCaseId ixvaroCaseId, IxvaroToRelativityOneConfigurationSettingsTemplate template)
        {
            if(template == null)
            {
                return null;
            }
            // Kept as a list rather than a dictionary, because exact name matches are removed from
            // it as they are claimed.
            List<RelativityField> relativityFields = relativityRepository.GetFields(workspaceId).ToList();
            IDictionary<IxvaroFieldId, IxvaroField> ixvaroFields = ixvaroRepository.GetFields(ixvaroCaseId)
                                                                       .ToDictionary(f => f.Id, f => f);

            IxvaroField remappedIdentifier = ixvaroFields.Values.FirstOrDefault(f => f.IsIdentifier);
            RelativityField defaultRelativityIdentifier = relativityFields.FirstOrDefault(f => f.IsIdentifier);
            var defaultFieldMapping = new IxvaroToRelativityFieldMapping
            {
                Source = GetIxvaroField(ixvaroFields, remappedIdentifier.Id),
                Target = GetRelativityField(relativityFields.ToDictionary(r => r.Id, r => r), defaultRelativityIdentifier.Id),
            };
            List<IxvaroToRelativityFieldMapping> map = new List<IxvaroToRelativityFieldMapping> { defaultFieldMapping };
            // Only mappings whose source field exists in the case survive. Source IDs have already
            // been rewritten by UpdateIxvaroCustomFields, so renamed or recreated custom fields still
            // match here.
            IEnumerable<IxvaroToRelativityFieldMapping> remapped = template.FieldMappings.Where(m => ixvaroFields.ContainsKey(m.Source.Id))
                                                                                       .Where(f => f.Target?.Type != FieldType.System)// Ignore system fields
                                                                                       .Select(f => new IxvaroToRelativityFieldMapping
                                                                                       {
                                                                                           Source = GetIxvaroField(ixvaroFields, f.Source.Id),
                                                                                           Target = GetUnMappedRelativityFieldDefinition(relativityFields, f.Target?.Name),
                                                                                       });
            // The sequence is lazy and runs once here, in the template's mapping order, which is
            // also the order in which exact-name targets are claimed.
            map.AddRange(remapped);
            return template with { FieldMappings = map };
        }

        /// <summary>
        /// Keeps only mappings whose target is non-null and whose source and target IDs still exist
        /// in the case and workspace. It swaps in the current field objects, so changed fields show
        /// their present state. Unlike GetFieldMappings, mappings with a null target are dropped.
        /// Example: three mappings whose targets are a live field, a deleted field and null yield
        /// one mapping.
        /// </summary>
        private IReadOnlyCollection<IxvaroToRelativityFieldMapping> RefreshFields(IEnumerable<IxvaroToRelativityFieldMapping> fieldMappings, RelativityWorkspaceId relativityWorkspaceId, IxvaroCaseId ixvaroCaseId)
        {
            var relativityFields = relativityRepository.GetFields(relativityWorkspaceId).ToDictionary(f => f.Id, f => f);
            var ixvaroFields = ixvaroRepository.GetFields(ixvaroCaseId).ToDictionary(f => f.Id, f => f);
            return fieldMappings.Where(f => f.Target != null && relativityFields.ContainsKey(f.Target.Id) && ixvaroFields.ContainsKey(f.Source.Id))
                                .Select(f => new IxvaroToRelativityFieldMapping
                                {
                                    Source = GetIxvaroField(ixvaroFields, f.Source.Id),
                                    Target = GetRelativityField(relativityFields, f.Target.Id)
                                })
                                .Where(f => f.Source != null)
                                .ToList();
        }

        /// <summary>
        /// Aligns the custom fields carried in a template file with the case's custom fields and
        /// rewrites mapping source IDs to match. File fields are resolved in order. A field whose
        /// ID exists in the case keeps it; otherwise a case custom field with the same name,
        /// compared case-sensitively, lends its ID; otherwise the field is created in the case.
        /// Example: file field 7 named Notes against case field 12 named Notes becomes field 12,
        /// and mappings from 7 then read 12.
        /// </summary>
        private IxvaroToRelativityOneConfigurationSettingsTemplateFile UpdateIxvaroCustomFields(IxvaroToRelativityOneConfigurationSettingsTemplateFile template, IxvaroCaseId ixvaroCaseId)
        {
            // Without custom fields in the file, nothing is remapped and no field is created.
            if (template.IxvaroCustomFields == null || !template.IxvaroCustomFields.Any())
            {
                return template;
            }
            var sceneCustomFields = new List<IxvaroCustomField>();
            var existingFields = ixvaroRepository.GetFields(ixvaroCaseId)
                                              .Where(f => f.Type == FieldType.Custom)
                                              .Cast<IxvaroCustomField>()
                                              .ToDictionary(f => f.Id, f => f);
            // Its Add throws on a repeated old ID, so the file's custom field IDs must be distinct
            // wherever they get remapped.
            var remapped = new KeyMapping();
            foreach (IxvaroCustomField field in template.IxvaroCustomFields)
            {
                if (existingFields.ContainsKey(field.Id))
                {
                    // Only the local dictionary takes the file's definition; the case field itself
                    // is not changed through the repository here.
                    existingFields[field.Id] = field;
                    sceneCustomFields.Add(field);
                } 
                else if(existingFields.Any(k => k.Value.Name.Equals(field.Name)))
                {
                    var replacementField = existingFields.First(k => k.Value.Name.Equals(field.Name));
                    // The file's definition is kept but under the case's ID. The dictionary entry
                    // is replaced, so later name checks see this version.
                    existingFields[replacementField.Key] = field with { Id = replacementField.Value.Id };
                    sceneCustomFields.Add(existingFields[replacementField.Key]);
                    remapped.Add(field.Id, existingFields[replacementField.Key].Id);
                }
                else
                {
                    IxvaroCustomField createdCustomField = ixvaroRepository.CreateCustomField(ixvaroCaseId, field);
                    // Adding the created field to the dictionary lets a later file field with the
                    // same name reuse it instead of creating another.
                    existingFields[createdCustomField.Id] = createdCustomField;
                    sceneCustomFields.Add(createdCustomField);
                    remapped.Add(field.Id, createdCustomField.Id);
                }
            }
            return template with
            {
                IxvaroCustomFields = sceneCustomFields,
                FieldMappings = template.FieldMappings.Select(f => 
                {
                    // Source IDs with no entry in the remap, such as non-custom fields or custom
                    // fields whose ID already existed, pass through unchanged.
                    return f with { Source = f.Source with { Id = remapped.GetNewId(f.Source.Id) } };
                }).ToList()
            };
        }
                                     
        /// <summary>
        /// Old-to-new field ID map; GetNewId returns the given ID itself when it was never
        /// remapped.
        /// </summary>
        private class KeyMapping
        {
            public void Add(IxvaroFieldId from, IxvaroFieldId to)
            {
                map.Add(from, to);
            }

            public IxvaroFieldId GetNewId(IxvaroFieldId from)
            {
                if(map.TryGetValue(from, out IxvaroFieldId value))
                {
                    return value;
                }
                return from;
            }

            private Dictionary<IxvaroFieldId, IxvaroFieldId> map = new Dictionary<IxvaroFieldId, IxvaroFieldId>();
        }

        /// <summary>
        /// ixvaroRepository supplies case fields and creates custom fields; relativityRepository
        /// supplies workspace fields; templateRepository parses and writes template files, while
        /// stored templates go through the base methods.
        /// </summary>
        private readonly IIxvaroRepository ixvaroRepository;
        private readonly IRelativityOneRepository relativityRepository;
        private readonly IIxvaroToRelativityOneTemplateRepository templateRepository;

    }
}
