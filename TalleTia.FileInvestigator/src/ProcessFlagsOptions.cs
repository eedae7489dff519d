/*
 * Bit flags combined with OR. OFF is 0, and each other value occupies its own distinct bit.
 */
namespace TalleTia.FileInvestigator {
	[System.Flags]
	public enum ProcessFlagsOptions {
		OFF = 0,
		ON = 1,
		PatternsInRAM = 2,
		NoRegistryWrites = 4,
		BVDPatternsInRAM = 8,
		DescAllInRAM = 16,
		DescPartialInRAM = 32,
		HashInRAM = 64,
		ReadOnlyMode = 128,
		Limbo = 256,
		ExtendedSectionChecks = 512,
		JustIdentify = 1024
	}
}
