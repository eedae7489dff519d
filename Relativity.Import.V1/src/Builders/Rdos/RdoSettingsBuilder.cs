/*
 * Builds the last stage of an RDO import and returns the shared ImportRdoSettings. WithRdo creates
 * an RdoSettings and runs the lambda, which sets the artifact type ID and then optionally a parent
 * column. Both steps write into that new object, so they depend on WithRdo running first.
 */
using System;
using Relativity.Import.V1.Models.Settings;

namespace Relativity.Import.V1.Builders.Rdos
{
	public class RdoSettingsBuilder : IWithRdoParentSetting, IWithRdoSetting, IWithRdo, Documents.IFinalInnerBuilder
	{
		private readonly ImportRdoSettings _importRdoSettings;

		internal RdoSettingsBuilder(ImportRdoSettings importRdoSettings)
		{
			_importRdoSettings = importRdoSettings;
		}

		public IWithRdoParentSetting WithArtifactTypeId(int artifactId)
		{
			_importRdoSettings.Rdo.ArtifactTypeID = artifactId;
			return this;
		}

		public Documents.IFinalInnerBuilder WithParentColumnIndex(int parentColumnIndex)
		{
			_importRdoSettings.Rdo.ParentColumnIndex = parentColumnIndex;
			return this;
		}

		public Documents.IFinalInnerBuilder WithoutParentColumnIndex()
		{
			// ParentColumnIndex stays null.
			return this;
		}

		public ImportRdoSettings WithRdo(Func<IWithRdoSetting, Documents.IFinalInnerBuilder> action)
		{
			_importRdoSettings.Rdo = new RdoSettings();

			action(this);
			return _importRdoSettings;
		}
	}
}
