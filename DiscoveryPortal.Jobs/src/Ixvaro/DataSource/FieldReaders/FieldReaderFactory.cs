namespace DiscoveryPortal.Jobs.Ixvaro.DataSource.FieldReaders
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using DiscoveryPortal.Common;
	using DiscoveryPortal.Domain.Fields;
	using VELMELIA.Communicator;
	using DiscoveryPortal.Ixvaro;
	using DiscoveryPortal.Ixvaro.Document;
	using DiscoveryPortal.Ixvaro.Fields;
	using DiscoveryPortal.Jobs.Relativity;

	using FieldId = VELMELIA.Communicator.FieldId;

	internal static class FieldReaderFactory
	{
		#region Constants and Fields

		/// <summary>
		/// The custom tag identifier prefix.
		/// </summary>
		private const string CustomTagIdentifierPrefix = "Tag.";

		#endregion

		#region Public Methods and Operators

		/// <summary>
		/// The create.
		/// </summary>
		/// <param name="configuration">
		/// The configuration.
		/// </param>
		/// <param name="documents">
		/// The documents.
		/// </param>
		/// <param name="selectedFields">
		/// The selected fields.
		/// </param>
		/// <param name="extendedFields">
		/// The extended fields.
		/// </param>
		/// <param name="tagFields">
		/// The tag fields.
		/// </param>
		/// <param name="customFields">
		/// The custom fields.
		/// </param>
		/// <returns>
		/// The collection of <see cref="FieldReader" />
		/// </returns>
		public static IReadOnlyCollection<FieldReader> Create(
			IxvaroDataSourceConfiguration configuration,
			IReadOnlyCollection<IxvaroDocumentDefinition> documents, 
			IReadOnlyCollection<IxvaroFieldId> selectedFields,
			IReadOnlyCollection<IxvaroField> extendedFields,
			IReadOnlyCollection<IxvaroField> tagFields,
			IReadOnlyCollection<IxvaroCustomField> customFields)
		{
			// Every document gets exactly one path entry; a duplicate document id makes
			// Dictionary.Add throw here.
			IDictionary<IxvaroDocumentId, string> paths = CreatePathDefinitions(documents, configuration.KeepOriginalFolderStructure);

			// Duplicates in the selection are dropped before conversion, so each selected field is
			// matched once.
			var selectedFieldIds = selectedFields.Distinct().Select(f => f.ToFieldId()).ToList();

			IEnumerable<FieldReader> complexReaders = CreateComplexReaders(configuration, paths);
			// Complex and tag readers replace any simple reader with the same field id, so their
			// ids are collected first and filtered out below.
			var complexFieldIds = complexReaders.Select(f => f.FieldId).ToList();

			IEnumerable<FieldReader> extendedFieldReaders = GetExtendedFieldReaders(extendedFields);

			IEnumerable<FieldReader> tagFieldReaders = GetTagFieldReaders(tagFields);
			var tagFieldIds = tagFieldReaders.Select(f => f.FieldId).ToList();		

			// Fields that custom fields coalesce from are pulled in even when not selected, so the
			// coalescing readers can find them.
			var customFieldChildIds = customFields.SelectMany(
				customField => customField.Fields,
				(customField, fieldId) => fieldId.ToFieldId());

			// Order matters: custom field readers are built from this list, so every source field
			// must already be in it.
			var simpleFields = SimpleFields.All
				.Where(f => selectedFieldIds.Contains(f.FieldId) || IxvaroCommunicatorDocument.RequiredFields.Contains(f.FieldId) || customFieldChildIds.Contains(f.FieldId))
				.Where(f => !complexFieldIds.Contains(f.FieldId))
				.Where(f => !tagFieldIds.Contains(f.FieldId))
				.Concat(complexReaders)
				.Concat(extendedFieldReaders)
				.Concat(tagFieldReaders)
				.ToList();

			// The custom readers are enumerated lazily, once for each remaining reader in the
			// filter below and again by Concat, so they are rebuilt on each pass.
			IEnumerable<FieldReader> customFieldReaders = GetCustomFieldReaders(customFields, simpleFields);

			// A custom reader replaces any earlier reader whose id it shares.
			simpleFields = simpleFields
				.Where(r => customFieldReaders.All(c => c.FieldId != r.FieldId))
				.Concat(customFieldReaders)
				.ToList();

			return simpleFields;
		}

		#endregion

		#region Methods

		/// <summary>
		/// The create complex readers.
		/// </summary>
		/// <param name="configuration">
		/// The configuration.
		/// </param>
		/// <param name="paths">
		/// The paths.
		/// </param>
		/// <returns>
		/// The collection of <see cref="FieldReader" />.
		/// </returns>
		private static IEnumerable<FieldReader> CreateComplexReaders(
			IxvaroDataSourceConfiguration configuration,
			IDictionary<IxvaroDocumentId, string> paths)
		{
			return new FieldReader[]
			{
				new LogicalPathReader(configuration, paths),
				new ExtractedTextReader(configuration.IncludeFullText)
			};
		}

		/// <summary>
		/// The create custom field reader.
		/// </summary>
		/// <param name="ixvaroCustomField">
		/// The ixvaro custom field.
		/// </param>
		/// <param name="allFields">
		/// The all fields.
		/// </param>
		/// <returns>
		/// A field reader.
		/// </returns>
		private static FieldReader CreateCustomFieldReader(
			IxvaroCustomField ixvaroCustomField,
			IReadOnlyCollection<FieldReader> allFields)
		{
			// An empty list would leave nothing to coalesce and make GetCustomFieldType fail on
			// First.
			if (!allFields.Any())
			{
				throw new ArgumentException("allFields must have at least one field reader");
			}

			// A source field with no reader becomes null here rather than being skipped, so
			// positions stay aligned with ixvaroCustomField.Fields.
			IList<FieldReader> fieldsToCoalesce = ixvaroCustomField.Fields
				.Select(f => f.ToFieldId()).ToList()
				.Select(fieldId => allFields.FirstOrDefault(f => (f.FieldId) == fieldId)).ToList();
			// Mixed source types fall back to string.
			Type type = GetCustomFieldType(fieldsToCoalesce);

			FieldReader baseFieldReader = new CoalescingFieldReader(ixvaroCustomField.Id, fieldsToCoalesce, type);

			// Only coalescing custom fields are supported; any other type throws.
			switch (ixvaroCustomField.CustomFieldType)
			{
				case IxvaroCustomFieldType.Coalescing:
					if (ixvaroCustomField.UseParentValue)
					{
						// Family members take the value that was read for their parent document.
						return new ParentFieldReader(ixvaroCustomField.Id, baseFieldReader);
					}

					return baseFieldReader;
				default:
					throw new ArgumentOutOfRangeException("Type");
			}
		}

		/// <summary>
		/// The create extended field reader.
		/// </summary>
		/// <param name="extendedField">
		/// The extended field.
		/// </param>
		/// <returns>
		/// A field reader.
		/// </returns>
		private static FieldReader CreateExtendedFieldReader(IxvaroField extendedField)
		{
			return new ExtendedFieldReader(extendedField.Id);
		}

		/// <summary>
		/// The create path definitions.
		/// </summary>
		/// <param name="documents">
		/// The documents.
		/// </param>
		/// <param name="keepOriginalFolderStructure">
		/// The keep original folder structure.
		/// </param>
		/// <returns>
		/// The path definitions.
		/// </returns>
		private static IDictionary<IxvaroDocumentId, string> CreatePathDefinitions(
			IEnumerable<IxvaroDocumentDefinition> documents, 
			bool keepOriginalFolderStructure)
		{
			var paths = new Dictionary<IxvaroDocumentId, string>();

			foreach (IxvaroDocumentDefinition document in documents)
			{
				string path = GeneratePath(document.SourceFilePath, keepOriginalFolderStructure);

				paths.Add(document.Id, path);
			}

			return paths;
		}

		/// <summary>
		/// The create tag field reader.
		/// </summary>
		/// <param name="tagField">
		/// The tag field.
		/// </param>
		/// <returns>
		/// The field reader.
		/// </returns>
		private static FieldReader CreateTagFieldReader(IxvaroField tagField)
		{
			return new TagFieldReader(tagField.Id);
		}

		/// <summary>
		/// The generate path.
		/// </summary>
		/// <param name="sourceFile">
		/// The source file.
		/// </param>
		/// <param name="keepOriginalFolderStructure">
		/// The keep original folder structure.
		/// </param>
		/// <returns>
		/// The path.
		/// </returns>
		private static string GeneratePath(string sourceFile, bool keepOriginalFolderStructure)
		{
			// With the folder structure off, every document gets an empty relative path, so all
			// land directly under the virtual root.
			if (!keepOriginalFolderStructure)
			{
				return string.Empty;
			}

			return sourceFile;
		}

		/// <summary>
		/// The get custom field readers.
		/// </summary>
		/// <param name="fields">
		/// The fields.
		/// </param>
		/// <param name="fieldReaders">
		/// The field readers.
		/// </param>
		/// <returns>
		/// The field readers.
		/// </returns>
		private static IEnumerable<FieldReader> GetCustomFieldReaders(IEnumerable<IxvaroField> fields, IReadOnlyCollection<FieldReader> fieldReaders)
		{
			if (fields == null)
			{
				yield break;
			}

			// Only entries whose type is Custom are used; the cast assumes such entries are
			// IxvaroCustomField instances.
			var ixvaroCustomFields = fields.Where(f => f.Type == FieldType.Custom).Cast<IxvaroCustomField>().ToList();

			foreach (IxvaroCustomField customField in ixvaroCustomFields)
			{
				yield return CreateCustomFieldReader(customField, fieldReaders);
			}
		}

		/// <summary>
		/// The get extended field readers.
		/// </summary>
		/// <param name="fields">
		/// The fields.
		/// </param>
		/// <returns>
		/// The field readers.
		/// </returns>
		private static IEnumerable<FieldReader> GetExtendedFieldReaders(IEnumerable<IxvaroField> fields)
		{
			if (fields == null)
			{
				yield break;
			}

			foreach (IxvaroField extendedField in fields)
			{
				yield return CreateExtendedFieldReader(extendedField);
			}
		}

		/// <summary>
		/// The get tag field readers.
		/// </summary>
		/// <param name="tagFields">
		/// The tag fields.
		/// </param>
		/// <returns>
		/// The field readers.
		/// </returns>
		private static IEnumerable<FieldReader> GetTagFieldReaders(IEnumerable<IxvaroField> tagFields)
		{
			if (tagFields == null)
			{
				yield break;
			}

			// Only tags whose id text starts with "Tag." get a reader; other tags are ignored.
			IEnumerable<IxvaroField> customTagFields =
				tagFields.Where(f => f.Id.ToString().StartsWith(CustomTagIdentifierPrefix));

			foreach (IxvaroField tagField in customTagFields)
			{
				yield return CreateTagFieldReader(tagField);
			}
		}

		/// <summary>
		/// The get field type.
		/// </summary>
		/// <param name="fields">
		/// The fields.
		/// </param>
		/// <returns>
		/// The type.
		/// </returns>
		private static Type GetCustomFieldType(IEnumerable<FieldReader> fields)
		{
			// Throws on an empty sequence; a null entry throws here too.
			Type type = fields.First().Type;

			if (!fields.All(f => f.Type == type))
			{
				return typeof(string);
			}

			return type;
		}

		#endregion
	}
}
