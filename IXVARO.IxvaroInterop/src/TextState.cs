/*
 * Text source kinds; Unknown is 255 rather than the next number.
 */
namespace IXVARO.IxvaroInterop
{
	public enum TextState
	{
		ExtractedText = 0,
		OcrText = 1,
		PrintedText = 2,
		LinkedText = 3,
		Unknown = 255
	}
}
