/*
 * Builds the last stage of a document import and returns the shared ImportDocumentSettings, ending
 * the chain. WithFolders creates a FolderSettings before running the lambda. The root-folder and
 * folder-path methods write into that object, so they depend on it existing.
 */
using System;
using Relativity.Import.V1.Models.Settings;

namespace Relativity.Import.V1.Builders.Documents
{
	public class FolderSettingsBuilder : IWithRootFolder, IWithFolderPath, IWithFolders, IFinalInnerBuilder
	{
		private readonly ImportDocumentSettings _importDocumentSettings;

		internal FolderSettingsBuilder(ImportDocumentSettings importDocumentSettings)
		{
			_importDocumentSettings = importDocumentSettings;
		}

		public ImportDocumentSettings WithFolders(Func<IWithRootFolder, IFinalInnerBuilder> nestedBuilderAction)
		{
			_importDocumentSettings.Folder = new FolderSettings();

			nestedBuilderAction(this);
			return _importDocumentSettings;
		}

		public ImportDocumentSettings WithoutFolders()
		{
			return _importDocumentSettings;
		}

		public IFinalInnerBuilder WithRootFolderID(int rootFolderID, Func<IWithFolderPath, IFinalInnerBuilder> nestedBuilderAction)
		{
			// This writes into the FolderSettings created by WithFolders. Without this call,
			// RootFolderID keeps its default of 0, which is also what WithDefaultRootFolder
			// leaves.
			_importDocumentSettings.Folder.RootFolderID = rootFolderID;

			return nestedBuilderAction(this);
		}

		public IFinalInnerBuilder WithDefaultRootFolder(Func<IWithFolderPath, IFinalInnerBuilder> nestedBuilderAction)
		{
			return nestedBuilderAction(this);
		}

		public IFinalInnerBuilder WithAllDocumentsInRootFolder()
		{
			return this;
		}

		public IFinalInnerBuilder WithFolderPathDefinedInColumn(int columnIndex)
		{
			_importDocumentSettings.Folder.FolderPathColumnIndex = columnIndex;

			return this;
		}
	}
}
