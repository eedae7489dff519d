/*
 * Selects which string field to fetch. The values run contiguously from 0 to 14, and Description,
 * being 0, is the default.
 */
namespace TalleTia.FileInvestigator {
	public enum GetStringOptions {
		Description = 0,
		Content = 1,
		Storage = 2,
		Platform = 3,
		TextType = 4,
		Background = 5,
		MIME = 6,
		Originator = 7,
		Notes = 8,
		ViewSoftware = 9,
		EditSoftware = 10,
		ConvertSoftware = 11,
		Reference = 12,
		NumberType = 13,
		NumberCalc = 14
	}
}
