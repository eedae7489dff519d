/*
 * Starts an RDO import chain with an empty ImportRdoSettings, beginning at the overlay-mode stage.
 */
using Relativity.Import.V1.Models.Settings;

namespace Relativity.Import.V1.Builders.Rdos
{
	public static class ImportRdoSettingsBuilder
	{
		public static IWithOverlayMode Create()
		{
			return new OverlaySettingsBuilder(new ImportRdoSettings());
		}
	}
}
