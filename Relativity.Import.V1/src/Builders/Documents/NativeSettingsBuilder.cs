/*
 * Builds the native-file stage of a document import, then passes the same ImportDocumentSettings
 * on to the image stage. WithNatives creates a NativeSettings before running the lambda. The
 * lambda picks a file-path column and then either a file-name column or none.
 */
using System;
using Relativity.Import.V1.Models.Settings;

namespace Relativity.Import.V1.Builders.Documents
{
	public class NativeSettingsBuilder : IWithNatives, IWithFilePaths, IWithFileNames, IFinalInnerBuilder
	{
		private readonly ImportDocumentSettings _importDocumentSettings;

		internal NativeSettingsBuilder(ImportDocumentSettings importDocumentSettings)
		{
			_importDocumentSettings = importDocumentSettings;
		}

		public IWithImages WithNatives(Func<IWithFilePaths, IFinalInnerBuilder> action)
		{
			_importDocumentSettings.Native = new NativeSettings();

			action(this);
			return new ImageSettingsBuilder(_importDocumentSettings);
		}

		public IWithImages WithoutNatives()
		{
			return new ImageSettingsBuilder(_importDocumentSettings);
		}

		public IWithFileNames WithFilePathDefinedInColumn(int columnIndex)
		{
			// This writes into the NativeSettings created by WithNatives, which must run first.
			_importDocumentSettings.Native.FilePathColumnIndex = columnIndex;
			return this;
		}

		public IFinalInnerBuilder WithFileNameDefinedInColumn(int columnIndex)
		{
			_importDocumentSettings.Native.FileNameColumnIndex = columnIndex;
			return this;
		}

		public IFinalInnerBuilder WithoutFileNameColumn()
		{
			// FileNameColumnIndex stays null.
			return this;
		}
	}
}
