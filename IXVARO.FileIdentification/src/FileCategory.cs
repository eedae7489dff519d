/*
 * Categories used as keys of the category-to-type-id map. Their values are explicit and run
 * without gaps from None at 0 to PriviDorUfdrDataFile at 41.
 */
namespace IXVARO.FileIdentification
{
	public enum FileCategory
	{
		None = 0,
		OutlookItem = 1,
		OfficeBin = 2,
		Pdf = 3,
		Odf = 4,
		OfficeXml = 5,
		MailFileMsg = 6,
		MailFileMime = 7,
		OutlookStore = 8,
		LotusNotesStore = 9,
		LotusNotesItem = 10,
		Pk = 11,
		Rar = 12,
		Tar = 13,
		TarBz2 = 14,
		TarGz = 15,
		TarZ = 16,
		Gz = 17,
		Bz2 = 18,
		Z = 19,
		Mbox = 20,
		Dbx = 21,
		StoreBasedMime = 22,
		SevenZip = 23,
		EncaseImage = 24,
		RawForensicImage = 25,
		ForensicImageSegmentFile = 26,
		PdfPortfolio = 27,
		Rtf = 28,
		Exif = 29,
		Ics = 30,
		Img = 31,
		Ufdr = 32,
		Communication = 33,
		Unknown = 34,
		SatchelPlus = 35,
		Zimbra = 36,
		Kmail = 37,
		Plist = 38,
		Mobile = 39,
		Raw25Image = 40,
		PriviDorUfdrDataFile = 41
	}
}
