/*
 * Return codes where Success is 0 and every other code is nonzero.
 */
namespace TalleTia.FileInvestigator {
	public enum ErrorReturnCodes {
		Success = 0,
		Failure = 1,
		FileNotFound = 2,
		StringNotFound = 3,
		PatternsNotFound = 4,
		BVDPatternsNotFound = 5,
		HashPatternsNotFound = 6,
		DescriptionsNotFound = 7,
		DatabaseRecordNotFound = 8,
		/// <summary>
		/// The numbering skips values here and further down, so codes are not contiguous and
		/// casting an arbitrary integer can give an unnamed value.
		/// </summary>
		CreateFileFailed = 19,
		CreateDirectoryFailed = 20,
		FormatNotSupported = 21,
		BadOrEmptyParameter = 22,
		ExpiredRegistrationKey = 23,
		OffsetTooLarge = 24,
		Exception = 25,
		ReadingFileFailed = 27,
		FileCorrupted = 32,
		MemoryAccessFailure = 35,
		BadObjectOffset = 36,
		FileExtractionFailure = 38,
		WorkingDirAccessFailure = 39,
		RegistryAccessFailure = 40,
		EndOfList = 41
	}
}
