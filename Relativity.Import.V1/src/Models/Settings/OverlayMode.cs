/*
 * Overlay modes chosen through IWithOverlayMode; Unknown (0) is the unset default.
 */
namespace Relativity.Import.V1.Models.Settings
{
 	public enum OverlayMode
	{
        Unknown=0,
        Append=1,
        Overlay=2,
        AppendOverlay=3
	}
}
