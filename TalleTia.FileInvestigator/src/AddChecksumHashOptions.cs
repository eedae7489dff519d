/*
 * Flags that select checksums and hashes. Each value is a distinct bit, so options combine with
 * bitwise OR.
 */
namespace TalleTia.FileInvestigator {
	[System.Flags]
	public enum AddChecksumHashOptions {
		None = 0,
		Checksum32bit = 1,
		SHA1Hash = 2,
		MD5Hash = 4,
		MD4Hash = 8,
		CRC32 = 16,
		SHA256Hash = 32,
		SHA384Hash = 64,
		SHA512Hash = 128
	}
}
