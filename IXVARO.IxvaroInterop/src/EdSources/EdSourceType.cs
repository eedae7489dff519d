/*
 * Names the source kinds, numbered 0 to 12 without gaps.
 */
namespace IXVARO.IxvaroInterop.EdSources
{
	public enum EdSourceType
	{
		EdocFolder = 0,
		OutlookMailFolder = 1,
		OutlookMailStore = 2,
		LotusMailStore = 3,
		GroupwiseMailstore = 4,
		FileCollection = 5,
		FileList = 6,
		OutlookExpress = 7,
		Mbox = 8,
		Thunderbird = 9,
		Groupwise = 10,
		Pegasus = 11,
		Eudora = 12
	}
}
