/*
 * Stores, loads, imports and exports templates that pair IXVARO case fields with Relativity
 * workspace fields, together with an IXVARO-to-Relativity configuration. Each public method times
 * itself with a Stopwatch and writes a debug log in a finally block, so the log line is written
 * even when the call throws. Stored mappings are not taken as they are: before saving they are
 * rebuilt from the current field lists of both repositories (GetFieldMappings), and on load they
 * are rebuilt and pruned (RefreshFields). Importing text first reconciles the file's custom fields
 * with the target case, then either refreshes the mappings (same workspace) or rematches
 * Relativity targets by name (other workspace). Last-used templates are looked up by workspace and
 * case, newest first, and updated in place when one exists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using DiscoveryPortal.Common;
using DiscoveryPortal.Domain.Fields;
using DiscoveryPortal.Domain.Relativity;
using DiscoveryPortal.Jobs.IxvaroToRelativity;
using DiscoveryPortal.Ixvaro;
using DiscoveryPortal.Ixvaro.Fields;
using VELMELIA.Logging;

namespace DiscoveryPortal.Templates.IxvaroToRelativity
{
	public sealed class IxvaroToRelativityConfigurationSettingsTemplateManager : TemplateManager<IxvaroToRelativityConfigurationSettingsTemplate>
	{
		private readonly IIxvaroRepository ixvaroRepository;
		private readonly IRelativityRepository relativityRepository;
		/// <summary>
		/// Held alongside the base class's copy because only this repository offers the file
		/// operations used by ReadFromText and WriteToFile.
		/// </summary>
		private readonly IIxvaroToRelativityTemplateRepository templateRepository;


		public IxvaroToRelativityConfigurationSettingsTemplateManager(
			IIxvaroToRelativityTemplateRepository templateRepository,
			IRelativityRepository relativityRepository,
			IIxvaroRepository ixvaroRepository)
			: base(templateRepository)
		{
			this.relativityRepository = relativityRepository;
			this.ixvaroRepository = ixvaroRepository;
			this.templateRepository = templateRepository;
		}

		public IxvaroToRelativityConfigurationSettingsTemplate Create(
			string name,
			RelativityWorkspaceId workspaceId,
			IxvaroCaseId ixvaroCaseId,
			IReadOnlyCollection<IxvaroToRelativityFieldMapping> fieldMappings,
			IxvaroRelativityConfiguration ixvaroToRelativityConfiguration)
		{
			var timed = Stopwatch.StartNew();
			try
			{
				// Unlike CreateWorkspaceTemplate, which starts from CreateLastUsed, this starts
				// from the CreateExported factory.
				var template = IxvaroToRelativityConfigurationSettingsTemplate.CreateExported(name, workspaceId, ixvaroCaseId)
					with
				{
					// Each incoming mapping is replaced by the current field definitions looked up
					// by id; a null fieldMappings yields null mappings rather than an exception.
					FieldMappings = GetFieldMappings(workspaceId, ixvaroCaseId, fieldMappings),
					IxvaroToRelativityConfiguration = ixvaroToRelativityConfiguration
				};

				return Create(template);
			}
			finally
			{
				Log.Debug(
					$"{nameof(IxvaroToRelativityConfigurationSettingsTemplateManager)}.{nameof(this.Create)}() completed for name '{name}', Relativity workspace ID '{workspaceId}', and IXVARO case ID '{ixvaroCaseId}' in {timed.ElapsedMilliseconds}ms.");
			}
		}


		/// <summary>
		/// Note that the FieldMappings property of the returned template is 
		/// not the same as what is saved in the template, it
		/// is refreshed if there are any missing mappings from
		/// the IXVARO or Relativity Cases to the FieldMappings element
		/// </summary>
		public override IxvaroToRelativityConfigurationSettingsTemplate Get(TemplateId templateId)
		{
			var timed = Stopwatch.StartNew();
			try
			{
				// The two-argument overload also restricts the lookup to this manager's template
				// type.
				var template = this.Get(templateId, TemplateType.IxvaroToRelativityConfigurationSettings);
				var fieldMappings = this.RefreshFields(template.FieldMappings, template.WorkspaceId, template.IxvaroCaseId);
				return template with { FieldMappings = fieldMappings };
			}
			finally
			{
				Log.Debug(
					$"{nameof(IxvaroToRelativityConfigurationSettingsTemplateManager)}.{nameof(this.Get)}() completed for templateId '{templateId}' in {timed.ElapsedMilliseconds}ms.");
			}
		}

		public override IReadOnlyCollection<IxvaroToRelativityConfigurationSettingsTemplate> GetAll()
		{
			var timed = Stopwatch.StartNew();
			try
			{
				return this.GetAll(TemplateType.IxvaroToRelativityConfigurationSettings);
			}
			finally
			{
				Log.Debug(
					$"{nameof(IxvaroToRelativityConfigurationSettingsTemplateManager)}.{nameof(this.GetAll)}() completed in {timed.ElapsedMilliseconds}ms.");
			}
		}

		public IxvaroToRelativityConfigurationSettingsTemplate GetLastUsedForWorkspace(RelativityWorkspaceId workspaceId, IxvaroCaseId ixvaroCaseId)
		{
			var timed = Stopwatch.StartNew();
			try
			{
				// The template found here already has refreshed mappings; null is returned when
				// the workspace has no last-used template for this case.
				var template = this.FindTemplateForWorkspaceAndCase(workspaceId, ixvaroCaseId);
				if (template != null)
				{
					return template;
				}

				return null;
			}
			finally
			{
				Log.Debug(
					$"{nameof(IxvaroToRelativityConfigurationSettingsTemplateManager)}.{nameof(this.GetLastUsedForWorkspace)}() completed for workspaceI {workspaceId} and ixvaroCaseId '{ixvaroCaseId}' in {timed.ElapsedMilliseconds}ms.");
			}
		}

		public IxvaroToRelativityConfigurationSettingsTemplate ReadFromFile(RelativityWorkspaceId workspaceId,
			IxvaroCaseId ixvaroCaseId, string filename)
		{
			var timed = Stopwatch.StartNew();
			try
			{
				var file = new FilePath(filename);
				// The file is read as UTF-8 and then goes through the same import path as pasted
				// text.
				return this.ReadFromText(workspaceId, ixvaroCaseId, file.ReadAllText(Encoding.UTF8));
			}
			finally
			{
				Log.Debug(
					$"{nameof(IxvaroToRelativityConfigurationSettingsTemplateManager)}.{nameof(this.ReadFromFile)}() completed for workspaceI {workspaceId}, ixvaroCaseId '{ixvaroCaseId}', and filename '{filename}' in {timed.ElapsedMilliseconds}ms.");
			}
		}

		public IxvaroToRelativityConfigurationSettingsTemplate ReadFromText(RelativityWorkspaceId workspaceId,
			IxvaroCaseId ixvaroCaseId,
			string content)
		{
			var timed = Stopwatch.StartNew();
			try
			{
				// A null parse result is passed straight back to the caller as null.
				var template = this.templateRepository.ReadFromText(content);
				if (template == null)
				{
					return null;
				}

				// Custom fields must be reconciled first: it rewrites mapping source ids to ids
				// that exist in this case, and RefreshFields would otherwise drop every mapping
				// whose source id came from another case.
				template = this.UpdateIxvaroCustomFields(template, ixvaroCaseId);

				if (template.WorkspaceId == workspaceId)
				{
					//need to refresh the fields mappings since they can change between possible imports
					template = template with { FieldMappings = this.RefreshFields(template.FieldMappings, workspaceId, ixvaroCaseId) };
					return template;
				}
				else
				{
					//different workspace
					return this.MapUnrelatedFields(workspaceId, ixvaroCaseId, template);
				}


			}
			finally
			{
				Log.Debug(
					$"{nameof(IxvaroToRelativityConfigurationSettingsTemplateManager)}.{nameof(this.ReadFromText)}() completed for workspaceId {workspaceId} and ixvaroCaseId '{ixvaroCaseId}' in {timed.ElapsedMilliseconds}ms.");
			}
		}

		public IReadOnlyCollection<IxvaroToRelativityFieldMapping> SaveLastUsedTemplate(RelativityWorkspaceId workspaceId,
			IxvaroCaseId ixvaroCaseId,
			IEnumerable<IxvaroToRelativityFieldMapping> fieldMappings,
			IxvaroRelativityConfiguration ixvaroRelativityConfiguration)
		{
			var timed = Stopwatch.StartNew();
			try
			{
				// Null is rejected here even though GetFieldMappings tolerates it, because the
				// resolved mappings are what this method returns.
				if (fieldMappings == null)
				{
					throw new ArgumentException($"{nameof(fieldMappings)} is required and must not be null");
				}

				var current = this.FindTemplateForWorkspaceAndCase(workspaceId, ixvaroCaseId);
				if (current == null)
				{
					// With no last-used template yet, one is created and the mappings it was
					// created with are returned.
					return this.CreateWorkspaceTemplate(workspaceId, ixvaroCaseId, fieldMappings, ixvaroRelativityConfiguration).FieldMappings;
				}
				var saveFieldMappings = this.GetFieldMappings(workspaceId, ixvaroCaseId, fieldMappings);
				// The refreshed mappings of the found template are replaced wholesale by the
				// resolved incoming ones.
				this.Update(current with
				{
					FieldMappings = saveFieldMappings,
					IxvaroToRelativityConfiguration = ixvaroRelativityConfiguration,
					IxvaroCaseId = ixvaroCaseId
				});
				return saveFieldMappings;
			}
			finally
			{
				Log.Debug(
					$"{nameof(IxvaroToRelativityConfigurationSettingsTemplateManager)}.{nameof(this.SaveLastUsedTemplate)}() completed for workspaceId {workspaceId} and ixvaroCaseId '{ixvaroCaseId}' in {timed.ElapsedMilliseconds}ms.");
			}
		}

		public void WriteToFile(FilePath filename, IxvaroToRelativityConfigurationSettingsTemplate template)
		{
			var timed = Stopwatch.StartNew();
			try
			{
				// Every field of type CustomFieldLookup must be an IxvaroCustomField, or Cast
				// throws InvalidCastException; they are handed to the file so that a later import
				// can match or recreate them through UpdateIxvaroCustomFields.
				var referencedCustomFields = this.ixvaroRepository.GetFields(template.IxvaroCaseId)
					.Where(f => f.Type == FieldType.CustomFieldLookup).Cast<IxvaroCustomField>().ToList();
				this.templateRepository.WriteToFile(filename,
					IxvaroToRelativityConfigurationSettingsTemplateFile.Create(template, referencedCustomFields));
			}
			finally
			{
				Log.Debug(
					$"{nameof(IxvaroToRelativityConfigurationSettingsTemplateManager)}.{nameof(this.WriteToFile)}() completed for filename '{filename.FullPath}' in {timed.ElapsedMilliseconds}ms.");
			}
		}

		private IxvaroToRelativityConfigurationSettingsTemplate CreateWorkspaceTemplate(RelativityWorkspaceId workspaceId,
			IxvaroCaseId ixvaroCaseId, IEnumerable<IxvaroToRelativityFieldMapping> fieldMappings,
			IxvaroRelativityConfiguration ixvaroToRelativityConfiguration)
		{
			var template = IxvaroToRelativityConfigurationSettingsTemplate.CreateLastUsed(workspaceId, ixvaroCaseId)
				with
			{
				FieldMappings = this.GetFieldMappings(workspaceId, ixvaroCaseId, fieldMappings),
				IxvaroToRelativityConfiguration = ixvaroToRelativityConfiguration
			};

			return this.Create(template);
		}

		private IxvaroToRelativityConfigurationSettingsTemplate FindTemplateForWorkspaceAndCase(
			RelativityWorkspaceId workspaceId, IxvaroCaseId ixvaroCaseId)
		{
			// Goes through the public GetAll, so every lookup loads all templates of this type and
			// logs that call too.
			var templates = this.GetAll()
				.Where(t => t.WorkspaceId == workspaceId)
				.Where(t => t.FieldMappingTemplateType == FieldMappingTemplateType.LastUsed);
			if (!templates.Any())
			{
				return null;
			}

			// Among the workspace's last-used templates, the first with the same case id is taken
			// after ordering by LastMod descending, so the newest wins when several match.
			if (templates.TryGetFirst(
				t => t.IxvaroCaseId == ixvaroCaseId,
				l => l.OrderByDescending(t => t.LastMod),
				out var template))
			{
				return template with
				{
					FieldMappings = this.RefreshFields(template.FieldMappings, workspaceId, ixvaroCaseId)
				};
			}

			return null;
		}

		private IReadOnlyCollection<IxvaroToRelativityFieldMapping> GetFieldMappings(RelativityWorkspaceId workspaceId,
			IxvaroCaseId ixvaroCaseId, IEnumerable<IxvaroToRelativityFieldMapping> fieldMappings)
		{
			if (fieldMappings == null)
			{
				return null;
			}

			// ToDictionary throws ArgumentException if a repository returns two fields with the
			// same id.
			var relativityFields =
				this.relativityRepository.GetFields(workspaceId)
					.ToDictionary(f => f.Id, f => f);
			var ixvaroFields = this.ixvaroRepository.GetFields(ixvaroCaseId).ToDictionary(f => f.Id, f => f);
			// One output mapping per input mapping, in input order: an unknown source id gives a
			// null Source, and a null or unknown target gives a null Target, so nothing is dropped
			// here.
			return fieldMappings.Select(f => new IxvaroToRelativityFieldMapping
			{
				Source = this.GetIxvaroField(ixvaroFields, f.Source.Id),
				Target = f.Target == null ? null : this.GetRelativityField(relativityFields, f.Target.Id)
			}).ToList();
		}

		private IxvaroField GetIxvaroField(IDictionary<IxvaroFieldId, IxvaroField> fields, IxvaroFieldId id)
		{
			return fields.TryGetValue(id, out var field) ? field : null;
		}

		private RelativityField GetRelativityField(IDictionary<RelativityFieldId, RelativityField> relativityFields,
			RelativityFieldId id)
		{
			return relativityFields.TryGetValue(id, out var field) ? field : null;
		}

		private RelativityField GetUnMappedRelativityFieldDefinition(List<RelativityField> relativityFields,
			string fieldName)
		{
			if (string.IsNullOrWhiteSpace(fieldName))
			{
				return null;
			}

			// An exact name match ignoring case is removed from the list so that a later mapping
			// cannot claim the same field.
			var nameMatch = relativityFields.FirstOrDefault(f =>
				f.Name.Equals(fieldName, StringComparison.OrdinalIgnoreCase));
			if (nameMatch != null)
			{
				relativityFields.Remove(nameMatch);
				return nameMatch;
			}

			// Fuzzy fallback: every remaining field is offered to the matcher, and a field chosen
			// this way stays in the list and can be chosen again.
			var levenshteinMatcher = new LevenshteinMatcher(fieldName);
			foreach (var field in relativityFields)
			{
				levenshteinMatcher.Match(field);
			}

			// Only a ClosestField whose LastSimilarity is at least 0.85 is accepted; below that
			// the mapping keeps a null target.
			if (levenshteinMatcher.LastSimilarity >= 0.85)
			{
				return levenshteinMatcher.ClosestField;
			}

			return null;
		}

		private IxvaroToRelativityConfigurationSettingsTemplate MapUnrelatedFields(RelativityWorkspaceId workspaceId,
			IxvaroCaseId ixvaroCaseId,
			IxvaroToRelativityConfigurationSettingsTemplate template)
		{
			if (template == null)
			{
				return null;
			}

			var relativityFields = this.relativityRepository.GetFields(workspaceId).ToList();
			var ixvaroFields = this.ixvaroRepository.GetFields(ixvaroCaseId).ToDictionary(f => f.Id, f => f);

			// Both sides need an identifier field; if either has none, FirstOrDefault yields null
			// and reading its Id throws NullReferenceException.
			var relativityIdentityField = relativityFields.FirstOrDefault(f => f.IsIdentifier);
			var ixvaroIdentityField = ixvaroFields.Values.FirstOrDefault(f => f.IsIdentifier);

			var identityMapping = new IxvaroToRelativityFieldMapping
			{
				Source = this.GetIxvaroField(ixvaroFields, ixvaroIdentityField.Id),
				Target = this.GetRelativityField(relativityFields.ToDictionary(r => r.Id, r => r),
					relativityIdentityField.Id)
			};
			// The identifier pairing always comes first in the result, ahead of the name-matched
			// mappings.
			var mapped = new List<IxvaroToRelativityFieldMapping>() { identityMapping };
			// Mappings whose source is absent from the case are dropped, and so are those with a
			// SingleChoice target; a mapping with a null target passes the filter and, since its
			// name is null, keeps a null target. The query is deferred, so names are claimed
			// during AddRange in the template's mapping order.
			var unmapped = template.FieldMappings.Where(m => ixvaroFields.ContainsKey(m.Source.Id))
				.Where(f => f.Target?.Type != FieldType.SingleChoice).Select(f =>
				{
					return new IxvaroToRelativityFieldMapping
					{
						Source = this.GetIxvaroField(ixvaroFields, f.Source.Id),
						Target = this.GetUnMappedRelativityFieldDefinition(relativityFields, f.Target?.Name)
					};
				});
			mapped.AddRange(unmapped);

			return template with { FieldMappings = mapped };
		}

		private IReadOnlyCollection<IxvaroToRelativityFieldMapping> RefreshFields(IEnumerable<IxvaroToRelativityFieldMapping> fieldMappings,
			RelativityWorkspaceId relativityWorkspaceId, IxvaroCaseId ixvaroCaseId)
		{
			var relativityFields =
				this.relativityRepository.GetFields(relativityWorkspaceId)
					.ToDictionary(f => f.Id, f => f);
			var ixvaroFields = this.ixvaroRepository.GetFields(ixvaroCaseId).ToDictionary(f => f.Id, f => f);
			// A mapping survives only if its target is set and both field ids still exist, e.g.
			// with targets 5 and 9 and a workspace holding only field 5, just the first mapping is
			// returned.
			return fieldMappings.Where(f => f.Target != null && relativityFields.ContainsKey(f.Target.Id) && ixvaroFields.ContainsKey(f.Source.Id)).Select(f => new IxvaroToRelativityFieldMapping
			{
				Source = this.GetIxvaroField(ixvaroFields, f.Source.Id),
				Target = this.GetRelativityField(relativityFields, f.Target.Id)
			}).Where(m => m.Source != null).ToList();
		}

		private IxvaroToRelativityConfigurationSettingsTemplateFile UpdateIxvaroCustomFields(
			IxvaroToRelativityConfigurationSettingsTemplateFile template, IxvaroCaseId ixvaroCaseId)
		{
			// A file without custom fields needs no reconciliation and its mapping ids are left
			// unchanged.
			if (template.IxvaroCustomFields == null || !template.IxvaroCustomFields.Any())
			{
				return template;
			}

			var customFields = new List<IxvaroCustomField>();
			// Only custom lookup fields of the case are candidates for matching; the dictionary is
			// updated as the loop runs so later file fields see earlier results.
			var ixvaroFields = this.ixvaroRepository.GetFields(ixvaroCaseId).Where(f => f.Type == FieldType.CustomFieldLookup)
				.Cast<IxvaroCustomField>()
				.ToDictionary(f => f.Id, f => f);
			var remapped = new KeyMapping();
			foreach (var field in template.IxvaroCustomFields)
			{
				// Same id already in the case: the file's definition replaces the dictionary entry
				// and no remapping is needed.
				if (ixvaroFields.ContainsKey(field.Id))
				{
					ixvaroFields[field.Id] = field;
					customFields.Add(field);
				}
				else if (ixvaroFields.Any(k => k.Value.Name.Equals(field.Name)))
				{
					var existingField = ixvaroFields.First(k => k.Value.Name.Equals(field.Name));
					// Writing back into ixvaroFields lets a later file field with the same name match
					// this entry again, instead of creating a duplicate.
					ixvaroFields[existingField.Key] = field with { Id = existingField.Value.Id };
					customFields.Add(ixvaroFields[existingField.Key]);
					remapped.Add(field.Id, ixvaroFields[existingField.Key].Id);
				}
				else
				{
					// No id or name match: the field is created in the case and its file id is
					// remapped to the id the repository returns.
					var saved = this.ixvaroRepository.CreateCustomField(ixvaroCaseId, field);
					ixvaroFields[saved.Id] = saved;
					customFields.Add(saved);
					remapped.Add(field.Id, saved.Id);
				}
			}

			// Every mapping source id is rewritten through the remap table; ids with no entry stay
			// as they were.
			return template with
			{
				IxvaroCustomFields = customFields,
				FieldMappings = template.FieldMappings.Select(f => f with
				{
					Source = f.Source with { Id = remapped.GetNewId(f.Source.Id) }
				}).ToList()
			};
		}

		/// <summary>
		/// Translates file field ids to case field ids; Add throws on a repeated source id, and
		/// GetNewId returns the given id unchanged when it has no entry.
		/// </summary>
		private class KeyMapping
		{
			public void Add(IxvaroFieldId from, IxvaroFieldId to)
			{
				this.map.Add(from, to);
			}

			public IxvaroFieldId GetNewId(IxvaroFieldId from)
			{
				return this.map.TryGetValue(from, out var to) ? to : from;
			}

			private Dictionary<IxvaroFieldId, IxvaroFieldId> map = new();
		}
	}
}
