/*
 * A two-state switch; OFF is 0, so it is the enum's default value.
 */
namespace TalleTia.FileInvestigator {
	public enum FilterCRLFOptions {
		OFF = 0,
		ON = 1
	}
}
