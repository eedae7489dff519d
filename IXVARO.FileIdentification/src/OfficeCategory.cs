/*
 * Office application groups with explicit values, from None at 0 to ExcelOpenXMLFormat at 12.
 */
namespace IXVARO.FileIdentification
{
	public enum OfficeCategory
	{
		None = 0,
		Word = 1,
		Excel = 2,
		PowerPoint = 3,
		Project = 4,
		Visio = 5,
		Access = 6,
		InfoPath = 7,
		Publisher = 8,
		NotUsed1 = 9,
		NotUsed2 = 10,
		Unknown = 11,
		ExcelOpenXMLFormat = 12
	}
}
