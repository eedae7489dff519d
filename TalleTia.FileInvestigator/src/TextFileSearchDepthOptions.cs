/*
 * Three settings numbered 0 to 2; Disabled, being 0, is the default.
 */
namespace TalleTia.FileInvestigator {
	public enum TextFileSearchDepthOptions {
		Disabled = 0,
		DefaultDepth32 = 1,
		EntireFile = 2
	}
}
