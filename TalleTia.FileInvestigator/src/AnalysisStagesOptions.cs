/*
 * Flags that name analysis stages. The values from 2 upward are single distinct bits that combine
 * with OR.
 */
namespace TalleTia.FileInvestigator {
	[System.Flags]
	public enum AnalysisStagesOptions {
		/// <summary>
		/// Being zero, this is the default value, and HasFlag with it returns true for any value.
		/// </summary>
		AllExceptExtensionMatch = 0,
		AllStagesInDefaultOrder = 1,
		HeaderPatternMatch = 2,
		InterfilePatternMatch = 4,
		ByteDistributionPatternMatch = 8,
		FileExtensionMatch = 16,
		InterpretAndVerify = 32,
		HashCodeMatch = 64,
		HashCodeBeforeHeaderPattern = 128,
		HashCodeSecondary = 256,
		FloatingPatternSecondary = 512,
		FuzzyPattern = 1024,
		PreAnalysis = 2048,
		Signature = 4096,
		Directory = 8192,
		Template = 16384,
		Extrapolate = 32768
	}
}
