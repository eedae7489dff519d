/*
 * Levels are numbered 0 to 6, and Unidentified, being 0, is the default value.
 */
namespace TalleTia.FileInvestigator {
	public enum AccuracyLevels {
		Unidentified = 0,
		Low = 1,
		Medium = 2,
		High = 3,
		Good = 4,
		Highest = 5,
		Extremly = 6
	}
}
