/*
 * Defines integer file-type identifiers as named constants, grouped by the family their names
 * suggest. Because they are const fields, their values are copied into calling code at compile
 * time, so changing a value means rebuilding every caller. The values are neither sequential nor
 * in declaration order, and variants of one family are spread far apart, so code that tests for a
 * family must list each constant rather than compare against a range.
 */
using System.Diagnostics.CodeAnalysis;

namespace Data.Wrangler.API.FileIdentification
{
    [ExcludeFromCodeCoverage]
    // ReSharper disable once UnusedMember.Global
    // ReSharper disable once InconsistentNaming
    public class WellKnownFileTypes
    {
        /// <summary>
        /// The PDF variants do not sit near AdobePdf = 258: AdobePdfA1A is 4062, AdobePdfA is 4065
        /// and AdobePdfMacBinary is 1331. A check against AdobePdf alone misses every other PDF
        /// constant.
        /// </summary>
        public const int AdobePdf = 258;
        public const int AdobePdfA = 4065;
        public const int AdobePdfA1A = 4062;
        public const int AdobePdfA1B = 4063;
        public const int AdobePdfA2A = 4516;
        public const int AdobePdfA2B = 4517;
        public const int AdobePdfA2U = 4521;
        public const int AdobePdfA3A = 4522;
        public const int AdobePdfA3B = 4523;
        public const int AdobePdfA3U = 4524;
        public const int AdobePdfE = 4572;
        public const int AdobePdfE1 = 4573;
        public const int AdobePdfUa = 4574;
        public const int AdobePdfVt = 4583;
        public const int AdobePdfVt1 = 4584;
        public const int AdobePdfVt2 = 4585;
        public const int AdobePdfVt2S = 4586;
        public const int AdobePdfMacBinary = 1331;
        public const int AdobePdfX = 4064;
        public const int AdobePdfX1A = 4575;
        public const int AdobePdfX3 = 4576;
        public const int AdobePdfX4 = 4577;
        public const int AdobePdfX4P = 4578;
        public const int AdobePdfX5 = 4579;
        public const int AdobePdfX5G = 4580;
        public const int AdobePdfX5N = 4581;
        public const int AdobePdfX5Pg = 4582;
        /// <summary>
        /// AdobePdfv1_1 through AdobePdfv1_7 take the consecutive values 4676 to 4682, and the next
        /// five X constants continue from 4683 to 4687.
        /// </summary>
        public const int AdobePdfv1_1 = 4676;
        public const int AdobePdfv1_2 = 4677;
        public const int AdobePdfv1_3 = 4678;
        public const int AdobePdfv1_4 = 4679;
        public const int AdobePdfv1_5 = 4680;
        public const int AdobePdfv1_6 = 4681;
        public const int AdobePdfv1_7 = 4682;
        public const int AdobePdfX1_1999 = 4683;
        public const int AdobePdfX1_2001 = 4684;
        public const int AdobePdfX2 = 4685;
        public const int AdobePdfX1a_2003 = 4686;
        public const int AdobePdfX3_2003 = 4687;
        /// <summary>
        /// PdfPortfolio = 65536 and RawForensicImageSegment = 65537 are the only values at or above
        /// 65536, so they would not fit in a 16-bit field.
        /// </summary>
        public const int PdfPortfolio = 65536;
        /// <summary>
        /// The email message constants range from 536 to 3563 with other families in between;
        /// InternetMessage is 703 while its MIME and uuencoded forms are 1262 and 1263.
        /// </summary>
        public const int AppleEmailMessage = 536;
        public const int OpenWebMailEmailMessage = 550;
        public const int EarthlinkEmailMessage = 1937;
        public const int PkcsNo7SecureMimeMessage = 1810;
        public const int EudoraEmailMessage = 933;
        public const int EvolutionEmailMessage = 538;
        public const int MsOutlookExpressEmailMessage = 575;
        public const int GroupWiseMessage = 3108;
        public const int HordeImpEmailMessage = 542;
        public const int HotmailEmailMessage = 578;
        public const int MsMailEmailMessage = 545;
        public const int MuttEmailMessage = 546;
        public const int NetscapeEmailMessage = 3563;
        public const int InternetMessage = 703;
        public const int InternetMessageMime = 1262;
        public const int InternetMessageUuEncoded = 1263;
        public const int PineEmailMessage = 577;
        public const int ThunderbirdEmailMessage = 2605;
        public const int YahooEmailMessage = 2606;
        public const int TheBatEmailMessage = 2604;
        public const int GlobalMessageExchangeEmailMessage = 540;
        public const int GmailEmailMessage = 539;
        public const int ThunderbirdMailSummaryFile = 2816;
        public const int CalendarFile = 2072;
        /// <summary>
        /// The disk image constants are mixed: HardDiskImageMbrFat12 to HardDiskImageMbrFat32 are
        /// 2676 to 2678, yet HardDiskImageMbrNtfs = 2679 is declared after HardDiskImageMbrLinux =
        /// 2680. Declaration order gives no guide to the values.
        /// </summary>
        public const int EnCaseEvidenceSegment = 1440;
        public const int EnCaseEvidenceSegmentV2 = 4620;
        /// <summary>
        /// FloppyDiskImageMbrFat12 is 1473, but FloppyDiskImageMbrFat16 is 2675, right next to the
        /// hard-disk values.
        /// </summary>
        public const int FloppyDiskImageMbrFat12 = 1473;
        public const int FloppyDiskImageMbrFat16 = 2675;
        public const int WipedDataZeroes = 4103;
        public const int RawForensicImageSegment = 65537;
        public const int HardDiskImageMbrFat12 = 2676;
        public const int HardDiskImageMbrFat16 = 2677;
        public const int HardDiskImageMbrFat32 = 2678;
        public const int HardDiskImageMbrLinux = 2680;
        public const int HardDiskImageMbrNtfs = 2679;
        public const int HardDiskImageMbrSysLinux = 3126;
        public const int HardDiskImageMbr = 4104;
        public const int GhostDiskBackupDos = 2847;
        /// <summary>
        /// The Access constants run from 330 to 2396 in no order; MsAccessForm, MsAccessModule,
        /// MsAccessMacro and MsAccessQuery (852, 851, 854, 856) are close together but not
        /// consecutive.
        /// </summary>
        public const int LotusNotesDbStorageFacility = 900;
        public const int MsAccessDatabase = 865;
        public const int MsAccessDatabaseProject = 483;
        public const int MsAccessDatabaseTemplateAddition = 330;
        public const int MsAccessDatabaseTemplateOpenXml = 2396;
        public const int MsAccessDatabaseWizard = 522;
        public const int MsAccessForm = 852;
        public const int MsAccessLockFile = 829;
        public const int MsAccessMacro = 854;
        public const int MsAccessModule = 851;
        public const int MsAccessQuery = 856;
        public const int MsAccessReportSnapshot = 1521;
        public const int MsAccessReportSnapshotCompressed = 1560;
        public const int SqlServerMasterDatabase = 519;
        public const int SqlServerDatabaseChangesLog = 1556;
        public const int SqlQuery = 1079;
        public const int MsCompoundDocumentOle = 274;
        public const int MsEncryptedStructuredStorageObject = 3642;
        /// <summary>
        /// The 2007-2010 macro and template variants of Word, Excel and PowerPoint share one run of
        /// numbers: Word 4216 to 4218, Excel 4219 to 4221 and PowerPoint 4222 to 4225. Their plain
        /// Open XML forms instead sit at 2208, 2209 and 2210, next to MsOfficeDataOpenXml = 2207.
        /// </summary>
        public const int MsExcel20072010MacrosTemplate = 4221;
        public const int MsExcel20072010OpenXml = 2209;
        public const int MsExcel20072010Template = 4220;
        public const int MsExcel20072010WithMacros = 4219;
        public const int MsExcelMacBinary = 1766;
        /// <summary>
        /// MsExcelOle = 111 is far from the Open XML Excel value 2209, so each Excel format must be
        /// matched separately.
        /// </summary>
        public const int MsExcelOle = 111;
        public const int MsExcelOpenXmlBinary = 2626;
        public const int MsExcelXml = 1248;
        /// <summary>
        /// The CSV constant is declared among the Office types but holds 451;
        /// TabSeparatedValuesTextFile is declared with the text types as 1258.
        /// </summary>
        public const int CommaSeparatedValuesTextFile = 451;
        public const int MsOfficeBinder = 326;
        public const int MsInfoPathDocument = 2843;
        public const int MsOfficeDocumentXml = 1247;
        public const int MsOfficeDataOpenXml = 2207;
        public const int MsOneNoteNote = 2376;
        public const int MsOneNoteNoteXml = 4226;
        /// <summary>
        /// The mailbox containers are split between Outlook Express (1203 and 365) and Unix-style
        /// mailboxes (862, 863 and 3050), with separate ids for each.
        /// </summary>
        public const int MsOutlookExpressDatabase = 1203;
        public const int MsOutlookExpressMailbox = 365;
        public const int BerkeleyUnixMailbox = 862;
        public const int EudoraMailbox = 863;
        public const int MbxMailFolder = 3050;
        /// <summary>
        /// The Outlook store constants are not grouped by number: MsOutlookPst972002 is 336,
        /// MsOutlookPst20032007 is 2724, and MsOutlookOst972002 is 920 while MsOutlookOst20032010
        /// and MsOutlookOst2013 are 4560 and 4561.
        /// </summary>
        public const int MsOutlookMessage = 148;
        public const int MsOutlookOst972002 = 920;
        public const int MsOutlookOst20032010 = 4560;
        public const int MsOutlookOst2013 = 4561;
        public const int MsOutlookPst20032007 = 2724;
        public const int MsOfficeOutlook2003EmailMessage = 571;
        public const int MsOutlook2000ImoEmailMessage = 574;
        public const int MsOutlookPst972002 = 336;
        public const int MsOutlookRtfMessage = 1811;
        public const int MsPowerPointSlidesOle = 164;
        public const int MsPowerPointSlidesXml = 718;
        public const int MsPowerPoint20072010OpenXml = 2210;
        public const int MsPowerPoint20072010Slides = 4224;
        public const int MsPowerPoint20072010SlidesMacros = 4225;
        public const int MsPowerPoint20072010Template = 4223;
        public const int MsPowerPoint20072010WithMacros = 4222;
        public const int MsPowerPointSlidesMacBinary = 1758;
        public const int MsProject = 348;
        public const int MsProjectAnsi = 1253;
        public const int MsPublisher = 1356;
        public const int MsPublisherJobSubmissionPublication = 127;
        public const int MsPublisherWizardTemplate = 1304;
        /// <summary>
        /// The three RTF forms are 269, 3299 and 1756; a test for RTF input has to include all
        /// three.
        /// </summary>
        public const int MsRtf = 269;
        public const int MsRtfMac = 3299;
        public const int MsRtfMacBinary = 1756;
        public const int MsWriteDocument = 215;
        /// <summary>
        /// The Visio constants run from 1130 to 4552, with MsVisio34 = 1130 below MsVisio2 = 1132.
        /// </summary>
        public const int MsVisio2 = 1132;
        public const int MsVisio34 = 1130;
        public const int MsVisio2013DocumentOpenXml = 4551;
        public const int MsVisioFoxProMemoryVariables = 4552;
        public const int MsVisioReportDefinition = 2393;
        public const int MsVisioShapeStream = 3964;
        public const int MsVisioWorkspace = 1133;
        /// <summary>
        /// The Word constants span 216 to 4218; MsWordForMac = 216 and MsWordForDos = 217 sit next
        /// to MsWriteDocument = 215.
        /// </summary>
        public const int MsWord20072010MacrosTemplate = 4218;
        public const int MsWord20072010OpenXml = 2208;
        public const int MsWord20072010Template = 4217;
        public const int MsWord20072010WithMacros = 4216;
        public const int MsWord972003Ole = 229;
        public const int MsWordForDos = 217;
        public const int MsWordForMac = 216;
        public const int MsWordForMacMacBinary = 1761;
        public const int MsWordForOs2 = 2763;
        public const int MsWordPreOle = 2738;
        public const int MsWordXml = 1249;
        public const int MsWriteWordBackup = 1136;
        /// <summary>
        /// OpenDocumentChart through OpenDocumentTextWeb fill 2488 to 2503 with no gaps, each
        /// template directly after its base type; OpenDocumentOffice is declared among them but
        /// holds 1499.
        /// </summary>
        public const int OpenDocumentChart = 2488;
        public const int OpenDocumentChartTemplate = 2489;
        public const int OpenDocumentFormula = 2490;
        public const int OpenDocumentFormulaTemplate = 2491;
        public const int OpenDocumentGraphics = 2492;
        public const int OpenDocumentGraphicsTemplate = 2493;
        public const int OpenDocumentImage = 2494;
        public const int OpenDocumentImageTemplate = 2495;
        public const int OpenDocumentOffice = 1499;
        public const int OpenDocumentPresentation = 2496;
        public const int OpenDocumentPresentationTemplate = 2497;
        public const int OpenDocumentSpreadsheet = 2498;
        public const int OpenDocumentSpreadsheetTemplate = 2499;
        public const int OpenDocumentText = 2500;
        public const int OpenDocumentTextMaster = 2501;
        public const int OpenDocumentTextTemplate = 2502;
        public const int OpenDocumentTextWeb = 2503;
        /// <summary>
        /// The OpenOffice constants fill 2610 to 2615, but OpenOfficeDatabase is declared first and
        /// takes the highest value, 2615.
        /// </summary>
        public const int OpenOfficeDatabase = 2615;
        public const int OpenOfficeDrawingAndTemplate = 2610;
        public const int OpenOfficeMathFormula = 2611;
        public const int OpenOfficePresentationAndTemplate = 2612;
        public const int OpenOfficeSpreadsheetAndTemplate = 2613;
        public const int OpenOfficeTextAndTemplate = 2614;
        /// <summary>
        /// The three iWork constants take 4105 to 4107, between HardDiskImageMbr = 4104 and
        /// HyperTextMarkupLanguage5 = 4109.
        /// </summary>
        public const int AppleIWorkKeynotePresentation = 4105;
        public const int AppleIWorkPagesDocument = 4106;
        public const int AppleIWorkNumbersSpreadsheet = 4107;
        /// <summary>
        /// Archive ids are spread from 12 to 4571, and plain, encrypted and self-extracting forms
        /// each have their own id: PkZipArchive 12, PkZipEncryptedArchive 3176,
        /// PkZipSelfExtractingArchive 283.
        /// </summary>
        public const int PkZipArchive = 12;
        public const int PkZipArchiveMacBinary = 1735;
        public const int PkZipEncryptedArchive = 3176;
        public const int PkZipSelfExtractingArchive = 283;
        public const int WinZipArchiveAdvanced = 4571;
        public const int WinZipEncryptedArchive = 3177;
        public const int WinZipSelfExtractingArchive = 584;
        public const int TapeArchiveFile = 1087;
        public const int LzArchive = 4533;
        public const int LzipArchive = 3422;
        /// <summary>
        /// RarCompressedArchive = 1252 lies next to MsProjectAnsi = 1253 and TextFileUtf8 = 1254,
        /// so neighbouring numbers can belong to unrelated families.
        /// </summary>
        public const int RarCompressedArchive = 1252;
        public const int RarSelfExtractingArchive = 3164;
        public const int GzipUnixArchive = 44;
        public const int GnuTarArchive = 2313;
        public const int GzaCompressedArchive = 1609;
        /// <summary>
        /// JarCompressedArchive, JarCsCompressedArchive and JavaArchive take the consecutive values
        /// 1430 to 1432.
        /// </summary>
        public const int JarCompressedArchive = 1430;
        public const int JarCsCompressedArchive = 1431;
        public const int JavaArchive = 1432;
        public const int LzmaCompressedArchive = 2815;
        public const int SevenZipArchive = 1519;
        public const int SevenZipSelfExtractingArchive = 4227;
        public const int InstallShield5CabinetArchive = 347;
        public const int MsWindowsCabinetArchive = 99;
        public const int MsWindowsCabinetArchiveMacBinary = 2487;
        public const int MacOsXInstallerMacBinary = 2459;
        public const int MsSetupPackage = 953;
        public const int OpengroupPosixTarArchive = 2314;
        public const int UnixCompressArchive = 1088;
        public const int AbsolutePackagerSelfExtractingArchive = 1971;
        public const int BzipArchiveV1 = 2302;
        public const int BzipArchiveV2 = 1426;
        public const int BzaCompressedArchive = 1582;
        /// <summary>
        /// The image constants include some of the smallest values here, such as
        /// GraphicsInterchangeFormat = 4 and MsWindowsBitmap = 5, directly after TextFile = 3.
        /// </summary>
        public const int HsiJpegPicture = 173;
        public const int BigTagImageFileFormat = 2929;
        public const int StillPictureInterchangeFileFormat = 2921;
        public const int BmpGraphicImage = 162;
        public const int GraphicsInterchangeFormat = 4;
        public const int GraphicsInterchangeFormatMacBinary = 1747;
        public const int IbmOs2Bitmap = 287;
        /// <summary>
        /// Each JPEG and JPEG 2000 form is a separate id (1294, 509, 1660, 1733, 1332, 185), so
        /// matching JpegFileInterchangeFormatImage = 185 alone misses the rest.
        /// </summary>
        public const int Jpeg2000BitmapImage = 1294;
        public const int Jpeg2000BitmapImageMacBinary = 509;
        public const int Jpeg2000CodeStreamBitmap = 1660;
        public const int JpegFileInterchangeFormatImageMacBinary = 1733;
        public const int JpegFileInterchangeFormatMacResourceFork = 1332;
        public const int JpegFileInterchangeFormatImage = 185;
        public const int MsWindowsBitmap = 5;
        public const int MsWindowsBitmapMacBinary = 1778;
        public const int PaintbrushMultiPageFaxBitmap = 319;
        public const int PcPaintbrushBitmap = 11;
        public const int PortableNetworkGraphicsBitmap = 965;
        public const int TagImageFileFormatIntel = 321;
        public const int TagImageFileFormatMacBinary = 298;
        public const int TagImageFileFormatMotorola = 146;
        public const int TargaBitmapImage = 19;
        public const int XmlPaperSpecificationDocument = 2148;
        /// <summary>
        /// Bitness cannot be read from the values: the .NET library constants are 2686 for 32-bit
        /// and 2685 for 64-bit, while the .NET program constants further down are 2682 for 32-bit
        /// and 2683 for 64-bit.
        /// </summary>
        public const int MsWindowsDotNetLibrary32Bit = 2686;
        public const int MsWindowsDotNetLibrary64Bit = 2685;
        public const int MsWindowsControlPanelApplet = 296;
        public const int MsWindowsDriver16Bit = 292;
        public const int MsWindowsLibrary16Bit = 291;
        public const int MsWindowsLibrary32Bit = 325;
        public const int MsWindowsLibrary64Bit = 2684;
        public const int Os2Library32Bit = 2397;
        public const int MsSearchLog = 628;
        public const int MsWindowsEnhancedMetafile = 702;
        public const int TemporaryDataFileUnknownSource = 379;
        /// <summary>
        /// HTML and XML have one id per encoding, so a check against HyperTextMarkupLanguage = 315
        /// alone misses, for example, HyperTextMarkupLanguageUtf8 = 2831.
        /// </summary>
        public const int HyperTextMarkupLanguage = 315;
        public const int HtmlPlusXmlNamespace = 488;
        public const int HyperTextMarkupLanguageMacBinary = 1771;
        public const int HyperTextMarkupLanguageUtf16Be = 2829;
        public const int HyperTextMarkupLanguageUtf16Le = 2830;
        public const int HyperTextMarkupLanguageUtf32Be = 2827;
        public const int HyperTextMarkupLanguageUtf32Le = 2828;
        public const int HyperTextMarkupLanguageUtf8 = 2831;
        public const int HyperTextMarkupLanguage5 = 4109;
        public const int CascadingStyleSheet = 415;
        /// <summary>
        /// TextFile is 3, but its encoded forms are 1254 (UTF-8), 3341, 3342 and 1242. Code that
        /// treats only 3 as plain text skips all of them.
        /// </summary>
        public const int TextFile = 3;
        public const int TabSeparatedValuesTextFile = 1258;
        public const int TextFileMacBinary = 1734;
        public const int TextFileUnicodeScsu = 3342;
        public const int TextFileUtf7 = 3341;
        public const int TextFileUtf8 = 1254;
        public const int TextFileWithFormattingCodes = 3712;
        public const int TextFileUnicodeDoubleByteUtf16Le = 1242;
        /// <summary>
        /// As with HTML, XML has one id per encoding: 2327 to 2331 plus 342 and the MacBinary form
        /// 1772.
        /// </summary>
        public const int ExtensibleMarkupLanguage = 342;
        public const int ExtensibleMarkupLanguageMacBinary = 1772;
        public const int ExtensibleMarkupLanguageUtf16Be = 2329;
        public const int ExtensibleMarkupLanguageUtf16Le = 2330;
        public const int ExtensibleMarkupLanguageUtf32Be = 2327;
        public const int ExtensibleMarkupLanguageUtf32Le = 2328;
        public const int ExtensibleMarkupLanguageUtf8 = 2331;
        public const int ExtensibleMetadataPlatformSidecar = 2338;
        /// <summary>
        /// The log constants lie between 623 and 1237; MsWindowsSystemEventLog = 1236 sits just
        /// below MsWindowsRegistryLog = 1237.
        /// </summary>
        public const int LogFileUnknownSource = 660;
        public const int MsOutlookExpressLog = 623;
        public const int MsWindowsProfileSystemFile = 1232;
        public const int MsWindowsRegistryLog = 1237;
        public const int MsWindowsSystemEventLog = 1236;
        /// <summary>
        /// ConfigurationFileBinary = 1240 and ConfigurationFileText = 352 are separate ids, so both
        /// must be listed to match every configuration file.
        /// </summary>
        public const int ConfigurationFileBinary = 1240;
        public const int ConfigurationFileText = 352;
        public const int InitializationFile = 456;
        public const int MsWindowsDotNetAppConfiguration = 2189;
        public const int SetupInformation = 455;
        public const int SystemDriver = 214;
        /// <summary>
        /// Unknown is 0, which is also default(int), so an int that was never assigned compares
        /// equal to Unknown. TemporaryDataFileUnknownSource (379), LogFileUnknownSource (660) and
        /// DataFileUnknownSource (353) are different values and do not match it.
        /// </summary>
        public const int Unknown = 0;
        public const int MsOutlookFormTemplate = 909;
        public const int AdobeInDesignDocumentXml = 4372;
        /// <summary>
        /// The executable constants are scattered from 15 to 2683; MsWindowsProgram64Bit = 2681
        /// starts the run 2681 to 2686 that the .NET programs and the 64-bit and .NET libraries
        /// continue.
        /// </summary>
        public const int DosProgram = 15;
        public const int DosProgramTiny = 30;
        public const int MsWindowsDotNetProgram32Bit = 2682;
        public const int MsWindowsDotNetProgram64Bit = 2683;
        public const int MsWindowsProgram16Bit = 288;
        public const int MsWindowsProgram32Bit = 77;
        public const int MsWindowsProgram64Bit = 2681;
        public const int MsWindowsProgramWin386 = 289;
        /// <summary>
        /// EmptyFile has its own id, 316, and is distinct from Unknown = 0.
        /// </summary>
        public const int EmptyFile = 316;
        public const int PowerShellScript = 4003;
        public const int SourceCodeMakeFile = 405;
        public const int DataFileUnknownSource = 353;
        public const int MsWindowsCompliedHtmlHelpModule = 338;
        /// <summary>
        /// DosBatchFile = 22 and PowerShellScript = 4003 have nothing in their values that groups
        /// them together; as everywhere in this class, a category test has to name each constant.
        /// </summary>
        public const int DosBatchFile = 22;
        public const int StandardGeneralizedMarkupLanguage = 1060;
    }
}
