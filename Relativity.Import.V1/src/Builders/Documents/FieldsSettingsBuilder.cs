/*
 * Builds the field-mapping stage of a document import. While a caller-supplied lambda walks the
 * fluent interfaces, it collects column-to-field mappings in a private list. It then copies that
 * list onto the shared ImportDocumentSettings and hands the same settings to the folder stage. The
 * per-mapping options (file path, encoding, transcript, file size) edit the most recently added
 * mapping. For that reason each nested lambda runs right after its mapping is added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Relativity.Import.V1.Models.Settings;

namespace Relativity.Import.V1.Builders.Documents
{
	public class FieldsSettingsBuilder : IWithFieldsMapping, IWithField, IWithContainsFilePaths, IWithFileEncoding, IWithFileSize,
		IWithTranscript, IFinalInnerBuilder
	{
		private readonly ImportDocumentSettings _importDocumentSettings;
		/// <summary>
		/// Mappings are appended here one by one and turned into an array only after the caller's
		/// lambda returns.
		/// </summary>
		private readonly List<FieldMapping> _fieldMappings = new List<FieldMapping>();

		internal FieldsSettingsBuilder(ImportDocumentSettings importDocumentSettings)
		{
			_importDocumentSettings = importDocumentSettings;
		}

		public IWithFolders WithFieldsMapped(Action<IWithField> nestedBuilderAction)
		{
			// A fresh FieldsSettings replaces any earlier one. If the lambda adds nothing,
			// FieldMappings ends up as an empty array, not null.
			_importDocumentSettings.Fields = new FieldsSettings();

			nestedBuilderAction(this);

			_importDocumentSettings.Fields.FieldMappings = _fieldMappings.ToArray();

			return new FolderSettingsBuilder(_importDocumentSettings);
		}

		public IWithFolders WithoutFieldsMapped()
		{
			// Fields is left untouched, so it stays null on settings built from Create.
			return new FolderSettingsBuilder(_importDocumentSettings);
		}

		public IWithField WithField(int columnIndex, string field)
		{
			_fieldMappings.Add(new FieldMapping { ColumnIndex = columnIndex, Field = field });
			return this;
		}

		public IWithField WithObjectFieldContainingArtifactID(int columnIndex, string field)
		{
			_fieldMappings.Add(new FieldMapping
			{
				ColumnIndex = columnIndex,
				Field = field,
				ContainsID = true
			});

			return this;
		}

		public IWithField WithLongTextFieldContainingFilePath(int columnIndex, string field, Func<IWithFileEncoding, IFinalInnerBuilder> nestedBuilderAction)
		{
			_fieldMappings.Add(new FieldMapping
			{
				ColumnIndex = columnIndex,
				Field = field,
				ContainsFilePath = true
			});

			// This runs after the Add, so every Last() call made inside the lambda targets this
			// mapping.
			nestedBuilderAction(this);
			return this;
		}

		public IWithField WithExtractedTextField(int columnIndex, Func<IWithContainsFilePaths, IFinalInnerBuilder> nestedBuilderAction)
		{
			_fieldMappings.Add(new FieldMapping
			{
				ColumnIndex = columnIndex,
				Field = "Extracted Text"
			});

			nestedBuilderAction(this);
			return this;
		}

		public IFinalInnerBuilder WithExtractedTextInSeparateFiles(Func<IWithFileEncoding, IFinalInnerBuilder> nestedBuilderAction)
		{
			// This marks the Extracted Text mapping added by WithExtractedTextField. Last() throws
			// InvalidOperationException if no mapping has been added.
			_fieldMappings.Last().ContainsFilePath = true;

			return nestedBuilderAction(this);
		}

		public IFinalInnerBuilder WithExtractedTextInDataSource()
		{
			return this;
		}

		public IWithTranscript WithEncodingAutoDetection()
		{
			// Null is the value stored for auto-detection, and it overwrites any encoding set
			// earlier on this mapping.
			_fieldMappings.Last().Encoding = null;
			return this;
		}

		public IWithTranscript WithEncoding(string encoding)
		{
			_fieldMappings.Last().Encoding = encoding;
			return this;
		}

		public IWithFileSize WithTranscript()
		{
			_fieldMappings.Last().MayContainTranscript = true;
			return this;
		}

		public IWithFileSize WithoutTranscript()
		{
			_fieldMappings.Last().MayContainTranscript = false;
			return this;
		}

		public IFinalInnerBuilder WithFileSizeDefinedInColumn(int fileSizeColumnIndex)
		{
			_fieldMappings.Last().FileSizeColumnIndex = fileSizeColumnIndex;
			return this;
		}

		public IFinalInnerBuilder WithoutFileSize()
		{
			return this;
		}
	}
}
