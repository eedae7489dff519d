using System.Linq;
using Relativity.Import.V1.Builders.DataSource;
using Relativity.Import.V1.Builders.Documents;
using Relativity.Import.V1.Builders.Rdos;
using Relativity.Import.V1.Models.Settings;
using Relativity.Import.V1.Models.Sources;
using Xunit;

/// <summary>
/// Builds import settings through the fluent builders and reads back what each step of a chain
/// stored.
/// </summary>
public class SettingsBuilderTests
{
	[Fact]
	public void DocumentSettings_CarryEveryStepOfTheChain()
	{
		// Each lambda configures a nested builder, and the chain must pass through every section
		// (overlay, natives, images, fields, folders) in this order.
		var settings = ImportDocumentSettingsBuilder.Create()
			.WithAppendOverlayMode(k => k.WithKeyField("Control Number").WithMultiFieldOverlayBehaviour(MultiFieldOverlayBehaviour.MergeAll))
			.WithNatives(n => n.WithFilePathDefinedInColumn(2).WithFileNameDefinedInColumn(3))
			.WithImages(i => i.WithPageIDsReadFromInput().WithProduction(77).WithoutExtractedText().WithFileTypePDF())
			.WithFieldsMapped(f => f.WithField(0, "Control Number").WithExtractedTextField(4, t => t.WithExtractedTextInSeparateFiles(e => e.WithEncoding("utf-16").WithTranscript().WithFileSizeDefinedInColumn(5))))
			.WithFolders(f => f.WithRootFolderID(9, p => p.WithFolderPathDefinedInColumn(6)));

		Assert.Equal((OverlayMode.AppendOverlay, "Control Number", MultiFieldOverlayBehaviour.MergeAll), (settings.Overlay.Mode, settings.Overlay.KeyField, settings.Overlay.MultiFieldOverlayBehaviour));
		// Column indexes are nullable, and Value is read only because these steps set them.
		Assert.Equal((2, 3), (settings.Native.FilePathColumnIndex.Value, settings.Native.FileNameColumnIndex.Value));
		Assert.Equal((PageNumbering.ReadPageIDsFromInput, 77, FileType.PDF), (settings.Image.PageNumbering, settings.Image.ProductionID.Value, settings.Image.FileType));
		// WithExtractedTextField adds its own mapping under the field name "Extracted Text",
		// beside the fields mapped by name.
		var text = settings.Fields.FieldMappings.Single(m => m.Field == "Extracted Text");
		// Separate files set ContainsFilePath, so column 4 holds paths to the text rather than the
		// text. The encoding, the transcript flag and the size column belong to that file mode.
		Assert.Equal((4, true, "utf-16", true, 5), (text.ColumnIndex, text.ContainsFilePath, text.Encoding, text.MayContainTranscript, text.FileSizeColumnIndex.Value));
		Assert.Equal((9, 6), (settings.Folder.RootFolderID, settings.Folder.FolderPathColumnIndex.Value));

		// The Without steps and append mode leave their sections null rather than filled with
		// defaults.
		var plain = ImportDocumentSettingsBuilder.Create().WithAppendMode().WithoutNatives().WithoutImages().WithoutFieldsMapped().WithoutFolders();
		Assert.Null(plain.Overlay);
		Assert.Null(plain.Native);
		Assert.Null(plain.Fields);
	}

	[Fact]
	public void RdoSettings_CarryTypeParentAndFields()
	{
		var settings = ImportRdoSettingsBuilder.Create()
			.WithOverlayMode(k => k.WithDefaultKeyField().WithDefaultMultiFieldOverlayBehaviour())
			.WithFieldsMapped(f => f.WithField(0, "Name").WithObjectFieldContainsID(1, "Owner"))
			.WithRdo(r => r.WithArtifactTypeId(1000042).WithParentColumnIndex(2));

		// Overlay-only mode is taken from WithOverlayMode, and the default multi-field behaviour
		// is UseRelativityDefaults.
		Assert.Equal(OverlayMode.Overlay, settings.Overlay.Mode);
		Assert.Equal(MultiFieldOverlayBehaviour.UseRelativityDefaults, settings.Overlay.MultiFieldOverlayBehaviour);
		// WithObjectFieldContainsID marks the mapping so the column is read as IDs of the related
		// object rather than as names.
		Assert.True(settings.Fields.FieldMappings.Single(m => m.Field == "Owner").ContainsID);
		Assert.Equal((1000042, 2), (settings.Rdo.ArtifactTypeID, settings.Rdo.ParentColumnIndex.Value));
	}

	[Fact]
	public void DataSourceSettings_DefaultAndCustomDelimiters()
	{
		var load = DataSourceSettingsBuilder.Create().ForLoadFile(@"\\share\VOL1.DAT")
			.WithDefaultDelimiters().WithFirstLineContainingHeaders().WithEndOfLineForWindows()
			.WithStartFromBeginning().WithDefaultEncoding().WithDefaultCultureInfo();
		Assert.Equal((DataSourceType.LoadFile, '\u0014', 'þ', '®', ';', '\\', true), (load.Type, load.ColumnDelimiter, load.QuoteDelimiter, load.NewLineDelimiter, load.MultiValueDelimiter, load.NestedValueDelimiter, load.FirstLineContainsColumnNames));

		var custom = DataSourceSettingsBuilder.Create().ForLoadFile("b.csv")
			.WithDelimiters(d => d.WithColumnDelimiters(',').WithQuoteDelimiter('"').WithNewLineDelimiter('|').WithNestedValueDelimiter('/').WithMultiValueDelimiter('#'))
			.WithoutFirstLineContainingHeaders().WithEndOfLineForLinux().WithStartLineDefined(3).WithEncoding("utf-16").WithCultureInfo("de-DE");
		Assert.Equal((',', '"', '|', '/', '#'), (custom.ColumnDelimiter, custom.QuoteDelimiter, custom.NewLineDelimiter, custom.NestedValueDelimiter, custom.MultiValueDelimiter));
		Assert.Equal((DataSourceEndOfLine.Linux, 3, "utf-16", "de-DE"), (custom.EndOfLine, custom.StartLine, custom.Encoding, custom.CultureInfo));

		// An Opticon file also takes the local folder its image paths are resolved against. Its
		// default encoding comes out as "utf-8".
		var opticon = DataSourceSettingsBuilder.Create().ForOpticonFile("VOL1.OPT", "/data").WithDefaultDelimitersForOpticonFile()
			.WithEndOfLineForMac().WithStartFromBeginning().WithDefaultEncoding().WithDefaultCultureInfo();
		// Opticon settings keep the folder path exactly as passed.
		Assert.Equal((DataSourceType.Opticon, "/data", "utf-8"), (opticon.Type, opticon.AbsoluteLocalFolderPath, opticon.Encoding));
	}
}
