/*
 * Holds integer identifiers for file types as public static readonly fields, grouped loosely by
 * family: PDF variants, mail messages, disk images, Office formats, OpenDocument, archives, images
 * and a few others. The Excel, PowerPoint, Project and Visio verifiers write these values into
 * VerifiedFileType and use Unknown as their starting value. IsExtendedFileType checks an id
 * against the ExtendedFileTypes enum. The ids are not ordered by name or family, so code must
 * compare against named fields rather than assume ranges.
 */
using static IXVARO.FileIdentification.FiEngine.FileTypeDescriptions;

namespace IXVARO.FileIdentification
{
    /// <summary>
    /// The fields are static readonly rather than const, so their values are read at run time
    /// instead of being copied into callers. For the same reason they cannot be case labels in a
    /// switch statement, and code comparing ids must use if chains, a when clause or a lookup.
    /// </summary>
    public class WellKnownFileType
    {
        /// <summary>
        /// These ids are not contiguous by name: AdobePdfA1A is 4062, AdobePdfA1B 4063, AdobePdfX
        /// 4064 and AdobePdfA 4065. The base A id comes after its own subtypes, and the X id sits
        /// between them, so a subtype cannot be worked out by arithmetic on these numbers.
        /// </summary>
        public static readonly int AdobePdf = 258;

        public static readonly int AdobePdfA = 4065;

        public static readonly int AdobePdfA1A = 4062;

        public static readonly int AdobePdfA1B = 4063;

        public static readonly int AdobePdfA2A = 4516;

        public static readonly int AdobePdfA2B = 4517;

        public static readonly int AdobePdfA2U = 4521;

        public static readonly int AdobePdfA3A = 4522;

        public static readonly int AdobePdfA3B = 4523;

        public static readonly int AdobePdfA3U = 4524;

        /// <summary>
        /// E, E1 and Ua take 4572 to 4574. The X subtypes declared further down take 4575 to 4582,
        /// and the Vt ids declared here take 4583 to 4586, so numeric order differs from
        /// declaration order.
        /// </summary>
        public static readonly int AdobePdfE = 4572;

        public static readonly int AdobePdfE1 = 4573;

        public static readonly int AdobePdfUa = 4574;

        public static readonly int AdobePdfVt = 4583;

        public static readonly int AdobePdfVt1 = 4584;

        public static readonly int AdobePdfVt2 = 4585;

        public static readonly int AdobePdfVt2S = 4586;

        public static readonly int AdobePdfMacBinary = 1331;

        public static readonly int AdobePdfX = 4064;

        public static readonly int AdobePdfX1A = 4575;

        public static readonly int AdobePdfX3 = 4576;

        public static readonly int AdobePdfX4 = 4577;

        public static readonly int AdobePdfX4P = 4578;

        public static readonly int AdobePdfX5 = 4579;

        public static readonly int AdobePdfX5G = 4580;

        public static readonly int AdobePdfX5N = 4581;

        public static readonly int AdobePdfX5Pg = 4582;

        /// <summary>
        /// The version ids are consecutive: v1_1 is 4676 and each minor version adds one, up to
        /// v1_7 at 4682. The X ids below continue the run from 4683 to 4687.
        /// </summary>
        public static readonly int AdobePdfv1_1 = 4676;

        public static readonly int AdobePdfv1_2 = 4677;

        public static readonly int AdobePdfv1_3 = 4678;

        public static readonly int AdobePdfv1_4 = 4679;

        public static readonly int AdobePdfv1_5 = 4680;

        public static readonly int AdobePdfv1_6 = 4681;

        public static readonly int AdobePdfv1_7 = 4682;

        public static readonly int AdobePdfX1_1999 = 4683;

        public static readonly int AdobePdfX1_2001 = 4684;

        public static readonly int AdobePdfX2 = 4685;

        public static readonly int AdobePdfX1a_2003 = 4686;

        public static readonly int AdobePdfX3_2003 = 4687;

        /// <summary>
        /// This id and RawForensicImageSegment (65537) are the only values here above 5023, which
        /// is the next highest.
        /// </summary>
        public static readonly int PdfPortfolio = 65536;

        /// <summary>
        /// MimeVerifier and MsgVerifier expose only a category, not a file type id, so they set
        /// none of these message ids.
        /// </summary>
        public static readonly int AppleEmailMessage = 536;

        public static readonly int OpenWebMailEmailMessage = 550;

        public static readonly int EarthlinkEmailMessage = 1937;

        public static readonly int PkcsNo7SecureMimeMessage = 1810;

        public static readonly int EudoraEmailMessage = 933;

        public static readonly int EvolutionEmailMessage = 538;

        public static readonly int MsOutlookExpressEmailMessage = 575;

        public static readonly int GroupWiseMessage = 3108;

        public static readonly int HordeImpEmailMessage = 542;

        public static readonly int HotmailEmailMessage = 578;

        public static readonly int MsMailEmailMessage = 545;

        public static readonly int MuttEmailMessage = 546;

        public static readonly int NetscapeEmailMessage = 3563;

        public static readonly int InternetMessage = 703;

        public static readonly int InternetMessageMime = 1262;

        public static readonly int InternetMessageUuEncoded = 1263;

        public static readonly int PineEmailMessage = 577;

        public static readonly int ThunderbirdEmailMessage = 2605;

        public static readonly int YahooEmailMessage = 2606;

        public static readonly int TheBatEmailMessage = 2604;

        public static readonly int GlobalMessageExchangeEmailMessage = 540;

        public static readonly int GmailEmailMessage = 539;

        /// <summary>
        /// IcsVerifier likewise reports only FileCategory.Ics and never sets this id.
        /// </summary>
        public static readonly int CalendarFile = 2072;

        /// <summary>
        /// The floppy FAT12 and FAT16 ids (1473 and 2675) are separate from the hard disk ids.
        /// Those run from 2676 to 2680 for FAT12, FAT16, FAT32, NTFS and Linux.
        /// </summary>
        public static readonly int EnCaseEvidenceSegment = 1440;

        public static readonly int EnCaseEvidenceSegmentV2 = 4620;

        public static readonly int FloppyDiskImageMbrFat12 = 1473;

        public static readonly int FloppyDiskImageMbrFat16 = 2675;

        public static readonly int WipedDataZeroes = 4103;

        public static readonly int RawForensicImageSegment = 65537;

        public static readonly int HardDiskImageMbrFat12 = 2676;

        public static readonly int HardDiskImageMbrFat16 = 2677;

        public static readonly int HardDiskImageMbrFat32 = 2678;

        public static readonly int HardDiskImageMbrLinux = 2680;

        public static readonly int HardDiskImageMbrNtfs = 2679;

        public static readonly int HardDiskImageMbrSysLinux = 3126;

        public static readonly int HardDiskImageMbr = 4104;

        public static readonly int GhostDiskBackupDos = 2847;

        public static readonly int HardDiskImageGeneral = 4997;

        public static readonly int LotusNotesDbStorageFacility = 900;

        public static readonly int MsAccess = 1521;

        public static readonly int MsCompoundDocumentOle = 274;

        public static readonly int MsEncryptedStructuredStorageObject = 3642;

        /// <summary>
        /// MsExcelVerifier assigns the Excel ids as follows, all under OfficeXml: Xlsm to 4219,
        /// Xltx to 4220, Xltm to 4221, Xlsx to 2209, Xlam to 4947 and Xlsb to 2626.
        /// </summary>
        public static readonly int MsExcel20072010MacrosTemplate = 4221;

        public static readonly int MsExcel20072010OpenXml = 2209;

        public static readonly int MsExcel20072010Template = 4220;

        public static readonly int MsExcel20072010WithMacros = 4219;

        public static readonly int MsExcelMacBinary = 1766;

        /// <summary>
        /// Six Aspose.Cells formats share this id, all under OfficeBin: Excel97To2003, Xlt, Excel2,
        /// Excel3, Excel4 and Excel95. This id alone therefore cannot tell those versions apart.
        /// </summary>
        public static readonly int MsExcelOle = 111;

        public static readonly int MsExcelOpenXmlBinary = 2626;

        /// <summary>
        /// Assigned for SpreadsheetML, which MsExcelVerifier files under OfficeBin even though it
        /// is XML.
        /// </summary>
        public static readonly int MsExcelXml = 1248;
        
        public static readonly int MsExcel20072010AddInsMacros = 4947;

        public static readonly int MsOfficeBinder = 326;

        public static readonly int MsInfoPathDocument = 2843;

        public static readonly int MsOfficeDocumentXml = 1247;

        public static readonly int MsOfficeDataOpenXml = 2207;

        public static readonly int MsOneNoteNote = 2376;

        public static readonly int MsOneNoteNoteXml = 4226;

        /// <summary>
        /// DbxVerifier and MbxVerifier report only the Dbx and Mbox categories and set none of
        /// these mailbox ids.
        /// </summary>
        public static readonly int MsOutlookExpressDatabase = 1203;

        public static readonly int MsOutlookExpressMailbox = 365;

        public static readonly int BerkeleyUnixMailbox = 862;

        public static readonly int EudoraMailbox = 863;

        public static readonly int MbxMailFolder = 3050;

        /// <summary>
        /// MsgVerifier does not set this id; it only returns whether a Message could be built.
        /// </summary>
        public static readonly int MsOutlookMessage = 148;

        public static readonly int MsOutlookOst972002 = 920;

        public static readonly int MsOutlookOst20032010 = 4560;

        public static readonly int MsOutlookOst2013 = 4561;

        public static readonly int MsOutlookPst20032007 = 2724;

        public static readonly int MsOfficeOutlook2003EmailMessage = 571;

        public static readonly int MsOutlook2000ImoEmailMessage = 574;

        public static readonly int MsOutlookPst972002 = 336;

        public static readonly int MsOutlookRtfMessage = 1811;

        /// <summary>
        /// Assigned for Ppt, Pot and Pps alike, under OfficeBin.
        /// </summary>
        public static readonly int MsPowerPointSlidesOle = 164;

        public static readonly int MsPowerPointSlidesXml = 718;

        /// <summary>
        /// MsPowerPointVerifier assigns these under OfficeXml: Pptx to 2210, Pptm to 4222, Potx to
        /// 4223, Ppsx to 4224, Ppsm to 4225 and Potm to 4948.
        /// </summary>
        public static readonly int MsPowerPoint20072010OpenXml = 2210;

        public static readonly int MsPowerPoint20072010Slides = 4224;

        public static readonly int MsPowerPoint20072010SlidesMacros = 4225;

        public static readonly int MsPowerPoint20072010Template = 4223;

        public static readonly int MsPowerPoint20072010WithMacros = 4222;

        public static readonly int MsPowerPointSlidesMacBinary = 1758;
        
        public static readonly int MsPowerPoint20072010AddInsMacros = 4946;

        public static readonly int MsPowerPoint20072010TemplateMacros = 4948;

        public static readonly int MsPowerPoint20072010SlidesOpenXml = 4949;

        public static readonly int MsPowerPoint20072010SlidesMacrosOpenXml = 4950;
        
        /// <summary>
        /// MsProjectVerifier assigns this id for every MSPDI variant and MsProjectAnsi (1253) for
        /// MSPT97, both under OfficeBin.
        /// </summary>
        public static readonly int MsProject = 348;

        public static readonly int MsProjectAnsi = 1253;

        public static readonly int MsPublisher = 1356;

        public static readonly int MsRtf = 269;

        public static readonly int MsRtfMac = 3299; 

        public static readonly int MsRtfMacBinary = 1756;

        /// <summary>
        /// MsVisioVerifier assigns MsVisio2 for VSD_2003, MsVisio34 for VSD_2000 and
        /// MsVisio2013OpenXml (4551) for VSDX. Numerically MsVisio34 (1130) is lower than MsVisio2
        /// (1132).
        /// </summary>
        public static readonly int MsVisio2 = 1132;

        public static readonly int MsVisio34 = 1130;

        public static readonly int MsVisioWorkspace = 1133;

        public static readonly int MsVisio2013OpenXml = 4551;

        /// <summary>
        /// The Word, Excel and PowerPoint 2007/2010 variant ids form one run: Word 4216 to 4218,
        /// Excel 4219 to 4221 and PowerPoint 4222 to 4225. The plain OpenXml ids for the three are
        /// 2208, 2209 and 2210.
        /// </summary>
        public static readonly int MsWord20072010MacrosTemplate = 4218;

        public static readonly int MsWord20072010OpenXml = 2208;

        public static readonly int MsWord20072010Template = 4217;

        public static readonly int MsWord20072010WithMacros = 4216;

        public static readonly int MsWord972003Ole = 229;

        public static readonly int MsWord972003Template = 1760;

        public static readonly int MsWordForDos = 217;

        public static readonly int MsWordForMac = 216;

        public static readonly int MsWordForMacMacBinary = 1761;

        public static readonly int MsWordForOs2 = 2763;

        public static readonly int MsWordPreOle = 2738;

        public static readonly int MsWordXml = 1249;

        /// <summary>
        /// The OpenDocument ids run consecutively in declaration order from 2488 (Chart) to 2503
        /// (TextWeb). Only OpenDocumentOffice, at 1499, sits outside that run.
        /// </summary>
        public static readonly int OpenDocumentChart = 2488;

        public static readonly int OpenDocumentChartTemplate = 2489;

        public static readonly int OpenDocumentFormula = 2490;

        public static readonly int OpenDocumentFormulaTemplate = 2491;

        public static readonly int OpenDocumentGraphics = 2492;

        public static readonly int OpenDocumentGraphicsTemplate = 2493;

        public static readonly int OpenDocumentImage = 2494;

        public static readonly int OpenDocumentImageTemplate = 2495;

        public static readonly int OpenDocumentOffice = 1499;

        public static readonly int OpenDocumentPresentation = 2496;

        public static readonly int OpenDocumentPresentationTemplate = 2497;

        public static readonly int OpenDocumentSpreadsheet = 2498;

        public static readonly int OpenDocumentSpreadsheetTemplate = 2499;

        public static readonly int OpenDocumentText = 2500;

        public static readonly int OpenDocumentTextMaster = 2501;

        public static readonly int OpenDocumentTextTemplate = 2502;

        public static readonly int OpenDocumentTextWeb = 2503;

        /// <summary>
        /// The OpenOffice ids cover 2610 to 2615, but Database is declared first while holding the
        /// highest value, 2615.
        /// </summary>
        public static readonly int OpenOfficeDatabase = 2615;

        public static readonly int OpenOfficeDrawingAndTemplate = 2610;

        public static readonly int OpenOfficeMathFormula = 2611;

        public static readonly int OpenOfficePresentationAndTemplate = 2612;

        public static readonly int OpenOfficeSpreadsheetAndTemplate = 2613;

        public static readonly int OpenOfficeTextAndTemplate = 2614;

        /// <summary>
        /// Archive ids are scattered, for example PkZipArchive is 12 while PkZipEncryptedArchive is
        /// 3176, so family membership cannot be read from the number.
        /// </summary>
        public static readonly int PkZipArchive = 12;

        public static readonly int PkZipArchiveMacBinary = 1735;

        public static readonly int PkZipEncryptedArchive = 3176;

        public static readonly int PkZipSelfExtractingArchive = 283;

        public static readonly int WinZipArchiveAdvanced = 4571;

        public static readonly int WinZipEncryptedArchive = 3177;

        public static readonly int WinZipSelfExtractingArchive = 584;

        public static readonly int TapeArchiveFile = 1087;

        public static readonly int LzArchive = 4533;

        public static readonly int LzipArchive = 3422;

        public static readonly int RarCompressedArchive = 1252;

        public static readonly int RarSelfExtractingArchive = 3164;

        public static readonly int GzipUnixArchive = 44;

        public static readonly int GnuTarArchive = 2313;

        public static readonly int JarCompressedArchive = 1430;

        public static readonly int JarCsCompressedArchive = 1431;

        public static readonly int JavaArchive = 1432;

        public static readonly int LzmaCompressedArchive = 2815;

        public static readonly int SevenZipArchive = 1519;

        public static readonly int SevenZipSelfExtractingArchive = 4227;

        public static readonly int MsWindowsCabinetArchive = 99;

        public static readonly int MsWindowsCabinetArchiveMacBinary = 2487;

        public static readonly int OpengroupPosixTarArchive = 2314;

        public static readonly int UnixCompressArchive = 1088;

        public static readonly int AbsolutePackagerSelfExtractingArchive = 1971;

        public static readonly int BzipArchiveV1 = 2302;

        public static readonly int BzipArchiveV2 = 1426;

        /// <summary>
        /// Image ids are likewise unordered: GraphicsInterchangeFormat is 4 and its MacBinary form
        /// is 1747.
        /// </summary>
        public static readonly int HsiJpegPicture = 173;

        public static readonly int BigTagImageFileFormat = 2929;

        public static readonly int StillPictureInterchangeFileFormat = 2921;

        public static readonly int BmpGraphicImage = 162;

        public static readonly int GraphicsInterchangeFormat = 4;

        public static readonly int GraphicsInterchangeFormatMacBinary = 1747; 

        public static readonly int IbmOs2Bitmap = 287;

        public static readonly int Jpeg2000BitmapImage = 1294;

        public static readonly int Jpeg2000BitmapImageMacBinary = 509;

        public static readonly int Jpeg2000CodeStreamBitmap = 1660;

        public static readonly int JpegFileInterchangeFormatImageMacBinary = 1733;

        public static readonly int JpegFileInterchangeFormatMacResourceFork = 1332;

        public static readonly int JpegFileInterchangeFormatPicture = 185;

        public static readonly int MsWindowsBitmap = 5;

        public static readonly int MsWindowsBitmapMacBinary = 1778;

        public static readonly int PaintbrushMultiPageFaxBitmap = 319;

        public static readonly int PcPaintbrushBitmap = 11;

        public static readonly int PortableNetworkGraphicsBitmap = 965;

        public static readonly int TagImageFileFormatIntel = 321;

        public static readonly int TagImageFileFormatMacBinary = 298;

        public static readonly int TagImageFileFormatMotorola = 146;

        public static readonly int TargaBitmapImage = 19;

        public static readonly int XmlPaperSpecificationDocument = 2148;

        public static readonly int UniversalForensicExtractionDeviceReport = 5023;

        public static readonly int TextFile = 3;

        public static readonly int ExtensibleMarkupLanguage = 342;

        public static readonly int HyperTextMarkupLanguage = 315;

        public static readonly int SystemDriver = 214;

        /// <summary>
        /// The Excel, PowerPoint, Project and Visio verifiers write this zero to VerifiedFileType
        /// before detecting and keep it when no case matches. An int field left at its default also
        /// reads as Unknown.
        /// </summary>
        public static readonly int Unknown = 0;

        public static readonly int MsOutlookFormTemplate = 909;

        public static readonly int AdobeInDesignDocumentXml = 4372;

        public static readonly int DosProgramTiny = 30;

        public static readonly int EmptyFile = 316;

        public static readonly int PowerShellScript = 4003;

        public static readonly int CascadingStyleSheet = 415;

        /// <summary>
        /// Enum.IsDefined, reached through the enum type, returns true only for a value equal to a
        /// named member of ExtendedFileTypes. Combined flag values, and ids declared only in this
        /// class, give false. It throws ArgumentException if the enum's underlying type is not int.
        /// </summary>
        public static bool IsExtendedFileType(int fileTypeId) => ExtendedFileTypes.IsDefined(typeof(ExtendedFileTypes), fileTypeId);
    }
}
