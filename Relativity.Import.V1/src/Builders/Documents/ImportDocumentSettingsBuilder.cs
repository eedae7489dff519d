/*
 * Starts a document import chain with an empty ImportDocumentSettings, beginning at the
 * overlay-mode stage.
 */
using Relativity.Import.V1.Models.Settings;

namespace Relativity.Import.V1.Builders.Documents
{
	public class ImportDocumentSettingsBuilder
	{
		public static IWithOverlayMode Create()
		{
			return new OverlaySettingsBuilder(new ImportDocumentSettings());
		}
	}
}
