/*
 * Flags where ON is bit 1 and each higher value is a separate bit combined with OR.
 */
namespace TalleTia.FileInvestigator {
	[System.Flags]
	public enum GetDetailsOptions {
		OFF = 0,
		ON = 1,
		NOTOLE2 = 2,
		RAWUNICODE = 4,
		ADS = 8,
		NTFSOwner = 16
	}
}
