/*
 * Collects column-to-field mappings for an RDO import in a private list while the caller's lambda
 * runs. It then stores them as an array on the shared ImportRdoSettings and moves on to the RDO
 * stage. It has no nested per-mapping options, so each method adds one complete mapping.
 */
using System;
using System.Collections.Generic;
using Relativity.Import.V1.Models.Settings;

namespace Relativity.Import.V1.Builders.Rdos
{
	public class FieldsSettingsBuilder : IWithFields, IWithField, Documents.IFinalInnerBuilder
	{
		private readonly ImportRdoSettings _importRdoSettings;
		private readonly List<FieldMapping> _fieldMappings = new List<FieldMapping>();

		internal FieldsSettingsBuilder(ImportRdoSettings importRdoSettings)
		{
			_importRdoSettings = importRdoSettings;
		}

		public IWithRdo WithFieldsMapped(Action<IWithField> nestedBuilderAction)
		{
			// This is replaced on each call. A lambda that adds nothing yields an empty
			// FieldMappings array.
			_importRdoSettings.Fields = new FieldsSettings();

			nestedBuilderAction(this);

			_importRdoSettings.Fields.FieldMappings = _fieldMappings.ToArray();

			return new RdoSettingsBuilder(_importRdoSettings);
		}

		public IWithRdo WithoutFieldsMapped()
		{
			return new RdoSettingsBuilder(_importRdoSettings);
		}

		public IWithField WithField(int columnIndex, string field)
		{
			_fieldMappings.Add(new FieldMapping { ColumnIndex = columnIndex, Field = field });
			return this;
		}

		public IWithField WithObjectFieldContainsID(int columnIndex, string field)
		{
			_fieldMappings.Add(new FieldMapping
			{
				ColumnIndex = columnIndex,
				Field = field,
				ContainsID = true
			});

			return this;
		}

		public IWithField WithFileField(int columnIndex, string field)
		{
			_fieldMappings.Add(new FieldMapping
			{
				ColumnIndex = columnIndex,
				Field = field,
				ContainsFilePath = true
			});

			return this;
		}
	}
}
