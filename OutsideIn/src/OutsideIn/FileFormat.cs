/*
 * Builds a fixed catalogue of file formats in which each public static FileFormat field is created
 * from an integer id and a description string, and every caller shares the same instances. C# runs
 * the static initializers in the order they are written, once, when the type is first initialized,
 * so every field holds its instance before outside code can read it. Declaration order is not id
 * order: runs of consecutive ids alternate with jumps both up and back. The static idMap
 * dictionary, keyed by int and holding IFileFormat values, is the shared lookup state and has no
 * initializer of its own. Each instance carries readonly _Id, _Description, _MimeType and
 * _RecommendedExtension fields, and the initializers here pass only an id and a description.
 */
namespace OutsideIn
{
    using Common.Interface;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    public partial class FileFormat : IFileFormat
	{

		/// <summary>
		/// Shared lookup from an integer id to its IFileFormat. With no initializer it stays null
		/// until some code assigns it, so reading it earlier throws NullReferenceException. As a
		/// Dictionary&lt;int, IFileFormat&gt; it maps each key to exactly one value. Add with a key
		/// already present throws ArgumentException, while the indexer setter silently replaces the
		/// earlier value. The indexer getter throws KeyNotFoundException for an absent key, so
		/// TryGetValue is the way to probe an id such as 3004 without an exception.
		/// </summary>
		private static Dictionary<int, IFileFormat> idMap;

        /// <summary>
        /// Opens the longest unbroken run in the class. Ids rise by exactly one per field, from 1
        /// here to 233 at FI_MSPROJECT2016, so inside this run a field's id equals its position.
        /// For example, FI_TXT is the tenth field and passes 10, and FI_RTF is the twenty-ninth and
        /// passes 29.
        /// </summary>
        public static FileFormat FI_WORD4 = new FileFormat(1, "MS Word 4 Document");

        /// <summary>
        /// Every format is built with new FileFormat(id, description), and C# runs these
        /// initializers top to bottom. An initializer that read a field declared further down would
        /// therefore see null rather than an instance, so a new entry that refers to another entry
        /// must be declared after it.
        /// </summary>
        public static FileFormat FI_WORD5 = new FileFormat(2, "MS Word 5 Document");

        /// <summary>
        /// Field names are no guide to id order. FI_WORDSTAR5 is declared first and takes 3, and
        /// FI_WORDSTAR4 follows with 4, so code that needs version order must keep its own mapping
        /// rather than sort by id.
        /// </summary>
        public static FileFormat FI_WORDSTAR5 = new FileFormat(3, "WordStar 5 Document");

        /// <summary>
        /// The fields are static but not readonly, so code with access to them can assign a
        /// different instance. Any reference taken before such an assignment keeps pointing at the
        /// earlier object, and reference comparisons between the old and the new object then
        /// differ.
        /// </summary>
        public static FileFormat FI_WORDSTAR4 = new FileFormat(4, "WordStar 4 Document");

        public static FileFormat FI_WORDSTAR2000 = new FileFormat(5, "WordStar 2000 Document");

        /// <summary>
        /// Entries with the same name prefix are scattered across the run. FI_WORDPERFECT5 is 6,
        /// FI_WORDPERFECT42 is 24, FI_WORDPERFECT51 is 39, FI_WORDPERFECT6 is 75, FI_WORDPERFECT61
        /// is 97 and FI_WORDPERFECT8 is 139, so no single id range selects one family.
        /// </summary>
        public static FileFormat FI_WORDPERFECT5 = new FileFormat(6, "WordPerfect 5 Document");

        public static FileFormat FI_MULTIMATE36 = new FileFormat(7, "Multimate 3.6 Document");

        public static FileFormat FI_MULTIMATEADV = new FileFormat(8, "Multimate Adv Document");

        public static FileFormat FI_RFT = new FileFormat(9, "RFT Document");

        /// <summary>
        /// Several text entries are distinct objects with distinct ids: FI_TXT passes 10, FI_TEXT
        /// 170, FI_RAWTEXT 2052 and FI_ASCII 10000. A reference or id check against one of them
        /// never matches another, so a test for plain text has to name each one it means.
        /// </summary>
        public static FileFormat FI_TXT = new FileFormat(10, "TXT Document");

        public static FileFormat FI_SMART = new FileFormat(11, "Smart Document");

        public static FileFormat FI_SAMNA = new FileFormat(12, "SAMNA Document");

        public static FileFormat FI_PFSWRITEA = new FileFormat(13, "PFS Write (Groc Mac) Document");

        public static FileFormat FI_PFSWRITEB = new FileFormat(14, "PFS Write (Groc Win) Document");

        public static FileFormat FI_PROWRITE1 = new FileFormat(15, "Pro Write 1 Document");

        public static FileFormat FI_PROWRITE2 = new FileFormat(16, "Pro Write 2 Document");

        public static FileFormat FI_IBMWRITING = new FileFormat(17, "IBM Writing Document");

        public static FileFormat FI_FIRSTCHOICE = new FileFormat(18, "First Choice Document");

        public static FileFormat FI_WORDMARC = new FileFormat(19, "Wordmarc Document");

        /// <summary>
        /// FI_DIF passes 20 here, and FI_DIFSS, declared far below, passes 2275. They are separate
        /// objects, so matching one does not cover the other.
        /// </summary>
        public static FileFormat FI_DIF = new FileFormat(20, "DIF Document");

        public static FileFormat FI_VOLKSWRITER = new FileFormat(21, "Volks Writer Document");

        public static FileFormat FI_DX = new FileFormat(22, "DX Document");

        public static FileFormat FI_SPRINT = new FileFormat(23, "Sprint Document");

        /// <summary>
        /// Position 24 in the run gives id 24, which shows the one-per-field rule still holds this
        /// far down: counting declarations from FI_WORD4 and adding nothing yields the id.
        /// </summary>
        public static FileFormat FI_WORDPERFECT42 = new FileFormat(24, "WordPerfect 4.2 Document");

        public static FileFormat FI_TOTALWORD = new FileFormat(25, "Total Word Document");

        public static FileFormat FI_IWP = new FileFormat(26, "IWP Document");

        public static FileFormat FI_WORDSTAR55 = new FileFormat(27, "WordStar 5.5 Document");

        public static FileFormat FI_WANGWPS = new FileFormat(28, "Wang WPS Document");

        /// <summary>
        /// FI_RTF (29), FI_RTFJ (91) and FI_WORDPAD (94), whose description mentions Rich Text, are
        /// three separate ids. A check for rich text by id has to list all three.
        /// </summary>
        public static FileFormat FI_RTF = new FileFormat(29, "RTF Document");

        public static FileFormat FI_MACWORD3 = new FileFormat(30, "Word 3 (Word Mac) Document");

        public static FileFormat FI_MACWORD4 = new FileFormat(31, "Word 4 (Word Mac) Document");

        public static FileFormat FI_MASS11PC = new FileFormat(32, "Mass 11 (Mass-11 PC) Document");

        public static FileFormat FI_MACWRITEII = new FileFormat(33, "Write 2 (Mac Write) Document");

        public static FileFormat FI_XYWRITE = new FileFormat(34, "XYWrite Document");

        /// <summary>
        /// Descriptions mix a display name with parenthesized detail, as here, but the whole
        /// literal is a single string passed as the second constructor argument, and the id stays
        /// the only numeric key.
        /// </summary>
        public static FileFormat FI_FFT = new FileFormat(35, "First Formatted Text (FFT/F1) Document");

        public static FileFormat FI_MACWORDPERFECT = new FileFormat(36, "WordPerfect (WordPerf Mac) Document");

        public static FileFormat FI_DISPLAYWRITE4 = new FileFormat(37, "DisplayWrite 4 Document");

        public static FileFormat FI_MASS11VAX = new FileFormat(38, "Mass 11 (Mass-11 VAX) Document");

        /// <summary>
        /// At position 39 this passes 39. Nothing in the declaration links FI_WORDPERFECT51 to
        /// FI_WORDPERFECT5 apart from the shared text in their names and descriptions.
        /// </summary>
        public static FileFormat FI_WORDPERFECT51 = new FileFormat(39, "WordPerfect 5.1 Document");

        public static FileFormat FI_MULTIMATE40 = new FileFormat(40, "Multimate 4.0 Document");

        /// <summary>
        /// The description contains a raw ampersand. A C# literal needs no escape for it, but text
        /// built from descriptions for HTML or XML output has to escape it.
        /// </summary>
        public static FileFormat FI_QAWRITE = new FileFormat(41, "Q&A Write Document");

        public static FileFormat FI_MULTIMATENOTE = new FileFormat(42, "Multimate Note");

        public static FileFormat FI_PCFILELETTER = new FileFormat(43, "PC-File Letter Document");

        /// <summary>
        /// A worked check of the run: FI_MANUSCRIPT1 is the forty-fourth field after idMap and
        /// passes 44, and FI_MANUSCRIPT2 follows with 45.
        /// </summary>
        public static FileFormat FI_MANUSCRIPT1 = new FileFormat(44, "Manuscript 1 Document");

        public static FileFormat FI_MANUSCRIPT2 = new FileFormat(45, "Manuscript 2 Document");

        public static FileFormat FI_ENABLEWP = new FileFormat(46, "Enable WP Document");

        public static FileFormat FI_WINWRITE = new FileFormat(47, "Write 3 (Win Write) Document");

        /// <summary>
        /// FI_WORKS1 and FI_WORKS2 take 48 and 49, while later entries with WORKS in their names
        /// take 60, 68, 93, 105 and 190. Related names still have to be matched one by one.
        /// </summary>
        public static FileFormat FI_WORKS1 = new FileFormat(48, "MS Works 1 Document");

        public static FileFormat FI_WORKS2 = new FileFormat(49, "MS Works 2 Document");

        public static FileFormat FI_WORDSTAR6 = new FileFormat(50, "WordStar 6 Document");

        public static FileFormat FI_OFFICEWRITER = new FileFormat(51, "Office Writer Document");

        public static FileFormat FI_MACWORD4COMPLEX = new FileFormat(52, "Word 4 (Win Complex) Document");

        public static FileFormat FI_DISPLAYWRITE5 = new FileFormat(53, "DisplayWrite 5 Document");

        public static FileFormat FI_WINWORD1 = new FileFormat(54, "Word 1 (Win Word) Document");

        public static FileFormat FI_WINWORD1COMPLEX = new FileFormat(55, "Word 1 (Win Complex) Document");

        /// <summary>
        /// FI_AMI is 56 and FI_AMIPRO 57, and their clipboard counterparts sit later, at 70 and 72.
        /// </summary>
        public static FileFormat FI_AMI = new FileFormat(56, "Ami Document");

        public static FileFormat FI_AMIPRO = new FileFormat(57, "Ami Pro Document");

        public static FileFormat FI_FIRSTCHOICE3 = new FileFormat(58, "First Choice 3.0 Document");

        public static FileFormat FI_MACWORDPERFECT2 = new FileFormat(59, "WPerf Mac 2 Document");

        public static FileFormat FI_MACWORKSWP2 = new FileFormat(60, "Mac Works WP 2 Document");

        public static FileFormat FI_PROWRITEPLUS = new FileFormat(61, "ProWrite Plus Document");

        public static FileFormat FI_LEGACY = new FileFormat(62, "Legacy Document");

        public static FileFormat FI_SIGNATURE = new FileFormat(63, "Signature Document");

        public static FileFormat FI_WINWORDSTAR = new FileFormat(64, "Win WordStar Document");

        /// <summary>
        /// FI_WINWORD1 is 54, FI_WINWORD2 65, FI_WINWORD6 82, FI_WINWORD7 102 and FI_WINWORD97 126.
        /// Within this prefix the ids ascend with the number in the name, but unrelated entries
        /// fill the gaps between them.
        /// </summary>
        public static FileFormat FI_WINWORD2 = new FileFormat(65, "Word 2 (Win Word) Document");

        public static FileFormat FI_JUSTWRITE = new FileFormat(66, "Just Write Document");

        public static FileFormat FI_WORDSTAR7 = new FileFormat(67, "WordStar 7 Document");

        public static FileFormat FI_WINWORKSWP = new FileFormat(68, "Win Works WP Document");

        public static FileFormat FI_JUSTWRITE2 = new FileFormat(69, "Just Write 2 Document");

        /// <summary>
        /// FI_AMICLIP, FI_LEGACYCLIP and FI_PROWRITEPLUSCLIP take 70, 71 and 72, away from FI_AMI
        /// (56), FI_LEGACY (62) and FI_PROWRITEPLUS (61). Pairing a clipboard entry with its
        /// document entry therefore needs an explicit table, not arithmetic.
        /// </summary>
        public static FileFormat FI_AMICLIP = new FileFormat(70, "Ami Document Clipboard");

        public static FileFormat FI_LEGACYCLIP = new FileFormat(71, "Legacy Document Clipboard");

        public static FileFormat FI_PROWRITEPLUSCLIP = new FileFormat(72, "Prowrite Plus Document Clipboard");

        public static FileFormat FI_MACWORD5 = new FileFormat(73, "Word 5 (Win Word) Document");

        public static FileFormat FI_ENABLEWP4 = new FileFormat(74, "Enable WP 4 Document");

        public static FileFormat FI_WORDPERFECT6 = new FileFormat(75, "WordPerfect 6 Document");

        /// <summary>
        /// FI_WORD6 is 76 and FI_WINWORD6 is 82. The two are distinct instances, so code that
        /// accepts either must test both.
        /// </summary>
        public static FileFormat FI_WORD6 = new FileFormat(76, "MS Word 6 Document");

        public static FileFormat FI_DX31 = new FileFormat(77, "DX 3.1 Document");

        /// <summary>
        /// FI_WPFENCRYPT (78) and FI_WPFUNKNOWN (95) share a name prefix but are seventeen ids
        /// apart.
        /// </summary>
        public static FileFormat FI_WPFENCRYPT = new FileFormat(78, "WPF Encrypted Document");

        public static FileFormat FI_QAWRITE3 = new FileFormat(79, "Q&A Write 3 Document");

        public static FileFormat FI_MACWORDPERFECT3 = new FileFormat(80, "WordPerfect 3 (Mac) Document");

        public static FileFormat FI_CEOWORD = new FileFormat(81, "CEO Word Document");

        public static FileFormat FI_WINWORD6 = new FileFormat(82, "Word 6 (Win Word) Document");

        public static FileFormat FI_WORDPERFECT51J = new FileFormat(83, "WordPerfect 5.1J Document");

        /// <summary>
        /// FI_ICHITARO3 and FI_ICHITARO4 take 84 and 85, while FI_ICHITARO8 appears much later at
        /// 140.
        /// </summary>
        public static FileFormat FI_ICHITARO3 = new FileFormat(84, "Ichitaro 3 Document");

        public static FileFormat FI_ICHITARO4 = new FileFormat(85, "Ichitaro 4 Document");

        public static FileFormat FI_WINWORD1J = new FileFormat(86, "Word 1 (Japanese Win Word) Document");

        public static FileFormat FI_WINWORD5J = new FileFormat(87, "Word 5 (Japanese Win Word) Document");

        public static FileFormat FI_MATSU4 = new FileFormat(88, "Matsu 4 Document");

        public static FileFormat FI_MATSU5 = new FileFormat(89, "Matsu 5 Document");

        /// <summary>
        /// The ids still equal the positions here: FI_P1 is the ninetieth field and passes 90.
        /// </summary>
        public static FileFormat FI_P1 = new FileFormat(90, "P1 Document");

        public static FileFormat FI_RTFJ = new FileFormat(91, "RTFJ Document");

        public static FileFormat FI_CEOWRITE = new FileFormat(92, "CEO Write Document");

        public static FileFormat FI_WINWORKSWP3 = new FileFormat(93, "Win Works WP 3 Document");

        /// <summary>
        /// Position 94 gives 94. The run skips no number up to its last field, so counting
        /// declarations from FI_WORD4 gives the id directly anywhere between 1 and 233.
        /// </summary>
        public static FileFormat FI_WORDPAD = new FileFormat(94, "WordPad (Rich Text) Document");

        public static FileFormat FI_WPFUNKNOWN = new FileFormat(95, "WPF Unknown Document");

        public static FileFormat FI_WINWORD2_OLECONV = new FileFormat(96, "Word 2 (Win Word) Document (OLECONV-Supplied)");

        public static FileFormat FI_WORDPERFECT61 = new FileFormat(97, "WordPerfect 6.1 Document");

        public static FileFormat FI_FTDF = new FileFormat(98, "FTDF Document");

        public static FileFormat FI_WORDPERFECT5E = new FileFormat(99, "WordPerfect 5 Enhanced Document");

        public static FileFormat FI_WORDPERFECT6E = new FileFormat(100, "WordPerfect 6 Enhanced Document");

        /// <summary>
        /// FI_HTML passes 101, but HTML-related entries also sit at 109 to 117, 142, 147 to 149,
        /// 172 to 175, 177, 180, 181, 189, 2051 and in the 10038 and 10106 blocks. Deciding whether
        /// a format is HTML cannot be done with one range check.
        /// </summary>
        public static FileFormat FI_HTML = new FileFormat(101, "HTML Document");

        public static FileFormat FI_WINWORD7 = new FileFormat(102, "Word 7 (Win Word) Document");

        public static FileFormat FI_AREHANGEUL = new FileFormat(103, "Are Hangeul Document");

        public static FileFormat FI_HANA = new FileFormat(104, "Hana Document");

        public static FileFormat FI_WINWORKSWP4 = new FileFormat(105, "Win Works WP 4 Document");

        public static FileFormat FI_PERFECTWORKS1 = new FileFormat(106, "Perfect Works 1 Document");

        public static FileFormat FI_WORDPERFECT7 = new FileFormat(107, "WordPerfect 7 Document");

        public static FileFormat FI_WORDPRO = new FileFormat(108, "WordPro Document");

        /// <summary>
        /// FI_HTML_LATIN2 starts the encoding-specific HTML entries at 109 and FI_HTML_CYRILLICKOI8
        /// ends them at 117. The plain FI_CYRILLIC1251 and FI_CYRILLICKOI8 follow directly at 118
        /// and 119.
        /// </summary>
        public static FileFormat FI_HTML_LATIN2 = new FileFormat(109, "HTML LATIN2 Document (Cyrillic)");

        public static FileFormat FI_HTML_JAPANESESJIS = new FileFormat(110, "HTML JAPANESE SHIFT-JIS Document");

        public static FileFormat FI_HTML_JAPANESEEUC = new FileFormat(111, "HTML JAPANESE EUC Document");

        public static FileFormat FI_HTML_CHINESEBIG5 = new FileFormat(112, "HTML CHINESE BIG5 Document");

        public static FileFormat FI_HTML_CHINESEEUC = new FileFormat(113, "HTML CHINESE EUC Document");

        public static FileFormat FI_HTML_CHINESEGB = new FileFormat(114, "HTML CHINESE GB Document");

        public static FileFormat FI_HTML_KOREANHANGUL = new FileFormat(115, "HTML KOREAN HANGUL Document");

        public static FileFormat FI_HTML_CYRILLIC1251 = new FileFormat(116, "HTML CYRILLIC1251 Document");

        public static FileFormat FI_HTML_CYRILLICKOI8 = new FileFormat(117, "HTML CYRILLIC KOI8 Document");

        public static FileFormat FI_CYRILLIC1251 = new FileFormat(118, "CYRILLIC1251 Document");

        public static FileFormat FI_CYRILLICKOI8 = new FileFormat(119, "CYRILLIC KOI8 Document");

        /// <summary>
        /// The four FI_WWRITE_ entries occupy 120 to 123, one per encoding named in the identifier.
        /// The plain-text encodings with the same names sit in the 10000 block.
        /// </summary>
        public static FileFormat FI_WWRITE_SHIFTJIS = new FileFormat(120, "WWrite SHIFT-JIS Document");

        public static FileFormat FI_WWRITE_CHINESEGB = new FileFormat(121, "WWrite CHINESE GB Document");

        public static FileFormat FI_WWRITE_HANGEUL = new FileFormat(122, "WWrite HANGEUL Document");

        public static FileFormat FI_WWRITE_CHINESEBIG5 = new FileFormat(123, "WWrite CHINESE BIG5 Document");

        public static FileFormat FI_WPSPLUS = new FileFormat(124, "WPS Plus Document");

        public static FileFormat FI_MACWORD6 = new FileFormat(125, "Word 6 (Win Word) Document");

        /// <summary>
        /// FI_WINWORD97 is 126 and FI_MACWORD97 is 133, so the two entries with 97 in their names
        /// are seven ids apart.
        /// </summary>
        public static FileFormat FI_WINWORD97 = new FileFormat(126, "Word 97 (Win Word) Document");

        public static FileFormat FI_RAINBOW = new FileFormat(127, "Rainbow Document");

        public static FileFormat FI_INTERLEAF = new FileFormat(128, "Interleaf Document");

        /// <summary>
        /// The non-Japanese and Japanese MIFF entries are 6 apart for versions 3 to 5 (129→135,
        /// 130→136, 131→137) but only 1 apart for version 6 (166→167). No fixed offset converts one
        /// into the other.
        /// </summary>
        public static FileFormat FI_MIFF3 = new FileFormat(129, "MIFF3 Document");

        public static FileFormat FI_MIFF4 = new FileFormat(130, "MIFF 4 Document");

        public static FileFormat FI_MIFF5 = new FileFormat(131, "MIFF 5 Document");

        /// <summary>
        /// FI_TEXTMAIL is 132, separate from the MIME mail entries at 191 and 194 and from FI_MBOX
        /// at 1021.
        /// </summary>
        public static FileFormat FI_TEXTMAIL = new FileFormat(132, "Text Email Document");

        public static FileFormat FI_MACWORD97 = new FileFormat(133, "Word 97 (Mac) Document");

        public static FileFormat FI_INTERLEAFJ = new FileFormat(134, "Interleaf Document (Japanese)");

        public static FileFormat FI_MIFF3J = new FileFormat(135, "MIFF 3 Document (Japanese)");

        public static FileFormat FI_MIFF4J = new FileFormat(136, "MIFF 4 Document (Japanese)");

        public static FileFormat FI_MIFF5J = new FileFormat(137, "MIFF 5 Document (Japanese)");

        /// <summary>
        /// FI_MIFF55 at 138 sits after the Japanese MIFF entries, so the MIFF versions are not in
        /// id order: 3, 4, 5, then the 3J to 5J entries, then 5.5.
        /// </summary>
        public static FileFormat FI_MIFF55 = new FileFormat(138, "MIFF 5.5 Document");

        public static FileFormat FI_WORDPERFECT8 = new FileFormat(139, "WordPerfect 8 Document");

        public static FileFormat FI_ICHITARO8 = new FileFormat(140, "Ichitaro 8 Document");

        public static FileFormat FI_VCARD = new FileFormat(141, "v-card Document");

        public static FileFormat FI_HTML_CSS = new FileFormat(142, "HTML CSS Document");

        /// <summary>
        /// The MSG/OFT split is not tied to id parity outside the 2010 to 2031 block. This entry is
        /// 143 and FI_OUTLOOK_OFT_MAIL is 605, both odd.
        /// </summary>
        public static FileFormat FI_OUTLOOK_MSG_MAIL = new FileFormat(143, "Outlook (Mail) Document (MSG format)");

        public static FileFormat FI_POCKETWORD = new FileFormat(144, "Pocket Word Document");

        public static FileFormat FI_WORDPRO97 = new FileFormat(145, "Word Pro 97 Document");

        public static FileFormat FI_WINWORD2000 = new FileFormat(146, "Word 2000 (Win Word) Document");

        /// <summary>
        /// FI_W2KHTML, FI_XL2KHTML and FI_PP2KHTML take 147, 148 and 149, three consecutive ids
        /// inside the one-per-field run.
        /// </summary>
        public static FileFormat FI_W2KHTML = new FileFormat(147, "Word 2000 (HTML) Document");

        public static FileFormat FI_XL2KHTML = new FileFormat(148, "Excel 2000 (HTML) Document");

        public static FileFormat FI_PP2KHTML = new FileFormat(149, "PowerPoint 2000 (HTML) Document");

        /// <summary>
        /// FI_XML passes 150, FI_XML_DOCTYPE_HTML 181 and FI_XML_ANY 3005. A caller wanting any XML
        /// entry has to check more than this one id.
        /// </summary>
        public static FileFormat FI_XML = new FileFormat(150, "XML Document");

        /// <summary>
        /// The WML family occupies 151 to 164. FI_WML and FI_WMLB come first, then one entry per
        /// character encoding, ending with FI_WML_CSS at 164. FI_HTML_CSS, by contrast, sits at
        /// 142.
        /// </summary>
        public static FileFormat FI_WML = new FileFormat(151, "WML Document");

        public static FileFormat FI_WMLB = new FileFormat(152, "WMLB Document");

        public static FileFormat FI_HTML_JAPANESEJIS = new FileFormat(153, "HTML JAPANESE JIS Document");

        /// <summary>
        /// The WML encoding entries at 154 to 163 list their encodings in a different order from
        /// the HTML ones at 109 to 117, so no fixed offset maps an HTML encoding id to its WML
        /// twin.
        /// </summary>
        public static FileFormat FI_WML_CHINESEBIG5 = new FileFormat(154, "WML CHINESE BIG5 Document");

        public static FileFormat FI_WML_CHINESEEUC = new FileFormat(155, "WML CHINESE EUC Document");

        public static FileFormat FI_WML_CHINESEGB = new FileFormat(156, "WML CHINESE GB Document");

        public static FileFormat FI_WML_CYRILLIC1251 = new FileFormat(157, "WML CYRILLIC1251 Document");

        public static FileFormat FI_WML_CYRILLICKOI8 = new FileFormat(158, "WML CYRILLIC KOI8 Document");

        public static FileFormat FI_WML_JAPANESEJIS = new FileFormat(159, "WML JAPANESE JIS Document");

        public static FileFormat FI_WML_JAPANESESJIS = new FileFormat(160, "WML JAPANESE SHIFT-JIS Document");

        public static FileFormat FI_WML_JAPANESEEUC = new FileFormat(161, "WML JAPANESE EUC Document");

        public static FileFormat FI_WML_KOREANHANGUL = new FileFormat(162, "WML KOREAN HANGUL Document");

        public static FileFormat FI_WML_LATIN2 = new FileFormat(163, "WML LATIN2 Document (Cyrillic)");

        public static FileFormat FI_WML_CSS = new FileFormat(164, "WML CSS Document");

        /// <summary>
        /// Entries named FI_STAROFFICEWRITER are spread over 165, 187, 603 and 1612.
        /// </summary>
        public static FileFormat FI_STAROFFICEWRITER52 = new FileFormat(165, "StarOffice Writer 5.2 Document");

        public static FileFormat FI_MIFF6 = new FileFormat(166, "MIFF 6 Document");

        public static FileFormat FI_MIFF6J = new FileFormat(167, "MIFF 6 Document (Japanese)");

        public static FileFormat FI_MIFF = new FileFormat(168, "MIFF RTF Document");

        public static FileFormat FI_JAVASCRIPT = new FileFormat(169, "Java Script Document");

        /// <summary>
        /// FI_TEXT is 170. Like FI_TXT (10), it is its own instance with its own id.
        /// </summary>
        public static FileFormat FI_TEXT = new FileFormat(170, "Text Document");

        public static FileFormat FI_HDML = new FileFormat(171, "HDML Document");

        public static FileFormat FI_CHTML = new FileFormat(172, "ChTML Document");

        public static FileFormat FI_XHTMLB = new FileFormat(173, "XHTML Basic Document");

        public static FileFormat FI_HTMLAG = new FileFormat(174, "HTML AvantGo (Palm VII) Document");

        public static FileFormat FI_HTMLWCA = new FileFormat(175, "HTML Web Clipping Application Document");

        public static FileFormat FI_POCKETWORD20 = new FileFormat(176, "Pocket Word 2002 Document");

        /// <summary>
        /// FI_WIRELESSHTML at 177 sits between FI_POCKETWORD20 (176) and FI_HANGULWP97 (178), which
        /// shows that neighbouring ids in this run need not be related.
        /// </summary>
        public static FileFormat FI_WIRELESSHTML = new FileFormat(177, "Wireless HTML Document");

        public static FileFormat FI_HANGULWP97 = new FileFormat(178, "Hangul WP 97 Document");

        public static FileFormat FI_HANGULWP2002 = new FileFormat(179, "Hangul WP 2002 Document");

        public static FileFormat FI_HTMLUNICODE = new FileFormat(180, "HTML UNICODE Document");

        public static FileFormat FI_XML_DOCTYPE_HTML = new FileFormat(181, "XML DOCTYPE HTML Document");

        public static FileFormat FI_PAGEML = new FileFormat(182, "PageML Document");

        /// <summary>
        /// FI_EBCDIC is 183, while the per-code-page EBCDIC entries begin at 10026 and their HTML
        /// twins at 10038.
        /// </summary>
        public static FileFormat FI_EBCDIC = new FileFormat(183, "EBCDIC (External Binary-Coded Decimal Interchange Code) Document");

        public static FileFormat FI_WINWORD2002 = new FileFormat(184, "Microsoft Word 2002 Document");

        public static FileFormat FI_WINWORD2003 = new FileFormat(185, "Microsoft Word 2003 Document");

        public static FileFormat FI_MIME = new FileFormat(186, "MIME WordMail Document");

        /// <summary>
        /// This description matches FI_OPENOFFICEWRITER1's text exactly, but the ids differ (187
        /// and 1603). Descriptions are not unique keys, and lookups have to use the id or the field
        /// itself.
        /// </summary>
        public static FileFormat FI_STAROFFICEWRITER6 = new FileFormat(187, "OpenOffice 1 Writer Document");

        /// <summary>
        /// FI_OUTLOOK_PST is 188. Related personal-store entries use 402, 403 and 404, and
        /// FI_OST_2013 uses 1038.
        /// </summary>
        public static FileFormat FI_OUTLOOK_PST = new FileFormat(188, "Outlook Document (personal store file format)");

        public static FileFormat FI_XHTML = new FileFormat(189, "XHTML Document");

        public static FileFormat FI_MSWORKS2000 = new FileFormat(190, "Microsoft Works Word Processor 2000 Document");

        /// <summary>
        /// The MIME mail and news entries occupy 191 to 194, while FI_MIME is 186 and FI_MHTML 197.
        /// Together with FI_SMIME (2035) and FI_SMIME_CLEAR (2036), these are the MIME-named ids a
        /// caller must list.
        /// </summary>
        public static FileFormat FI_MIMEMAIL = new FileFormat(191, "MIME Mail Message Document");

        public static FileFormat FI_MIMENEWS = new FileFormat(192, "MIME News Message Document");

        public static FileFormat FI_MIMEOUTLOOKNEWS = new FileFormat(193, "MIME Outlook News Message Document");

        public static FileFormat FI_MIMEOUTLOOKEML = new FileFormat(194, "MIME Outlook Mail Message Document");

        public static FileFormat FI_VCAL = new FileFormat(195, "vCalendar Document");

        public static FileFormat FI_TNEF = new FileFormat(196, "Transport Neutral Encapsulation Format (TNEF) Document");

        public static FileFormat FI_MHTML = new FileFormat(197, "MIME Encapsulated Aggregate HTML Document");

        /// <summary>
        /// FI_SEARCHHTML is 198, while FI_SEARCHTEXT is 401 and the search markup entries range
        /// from 405 to 30801.
        /// </summary>
        public static FileFormat FI_SEARCHHTML = new FileFormat(198, "Search HTML");

        /// <summary>
        /// The descriptions of ids 199 through 221 all contain the word Database. FI_LOTUSNOTESDB
        /// (226) and the access entries at 228 to 231 carry the same word outside that span.
        /// </summary>
        public static FileFormat FI_SMARTDATA = new FileFormat(199, "Smart Database Format");

        public static FileFormat FI_DBASE3 = new FileFormat(200, "dBase3 Database Format");

        public static FileFormat FI_DBASE4 = new FileFormat(201, "dBase4 Database Format");

        public static FileFormat FI_FRAMEWORKIII = new FileFormat(202, "Framework III Database Format");

        public static FileFormat FI_WORKSDATA = new FileFormat(203, "Microsoft Works Database Format");

        public static FileFormat FI_DATAEASE = new FileFormat(204, "DataEase Database Format");

        public static FileFormat FI_PARADOX3 = new FileFormat(205, "Paradox 3 Database Format");

        public static FileFormat FI_PARADOX35 = new FileFormat(206, "Paradox 3.5 Database Format");

        public static FileFormat FI_QADBASE = new FileFormat(207, "Q&A Database Format");

        public static FileFormat FI_REFLEX = new FileFormat(208, "Reflex Database Format");

        /// <summary>
        /// The four FI_RBASE entries take 209 to 212 in declaration order.
        /// </summary>
        public static FileFormat FI_RBASEV = new FileFormat(209, "Nantucket R-Base V Database Format");

        public static FileFormat FI_RBASE5000 = new FileFormat(210, "Nantucket R-Base 5000 Database Format");

        public static FileFormat FI_RBASEFILE1 = new FileFormat(211, "Nantucket R-Base file1 Database Format");

        public static FileFormat FI_RBASEFILE3 = new FileFormat(212, "Nantucket R-Base file3 Database Format");

        public static FileFormat FI_FIRSTCHOICE_DB = new FileFormat(213, "First Choice Database Format");

        public static FileFormat FI_MACWORKSDB2 = new FileFormat(214, "Works Database 2 Format (Macintosh)");

        public static FileFormat FI_WINWORKSDB = new FileFormat(215, "Works Database Format (Windows)");

        public static FileFormat FI_PARADOX4 = new FileFormat(216, "Paradox 4 Database Format");

        /// <summary>
        /// FI_ACCESS1 is 217. The related FI_ACCESS entries are at 221 and 228 to 231, and
        /// FI_ACCESSSNAPSHOT is at 3135.
        /// </summary>
        public static FileFormat FI_ACCESS1 = new FileFormat(217, "MS Access Database Format (Access 1)");

        public static FileFormat FI_CEODB = new FileFormat(218, "CEO Database Format");

        public static FileFormat FI_WINWORKSDB3 = new FileFormat(219, "Works Win Database Format 3.0");

        public static FileFormat FI_WINWORKSDB4 = new FileFormat(220, "Works Win Database Format 4.0");

        public static FileFormat FI_ACCESS7 = new FileFormat(221, "Microsoft Access 97 Database Document");

        /// <summary>
        /// Within the FI_MSPROJECT group the ids ascend with the year in the name (222, 223, 224,
        /// 225, 227, 232, 233). 226 in the middle belongs to FI_LOTUSNOTESDB, so FI_MSPROJECT2010
        /// is 227, not 226.
        /// </summary>
        public static FileFormat FI_MSPROJECT98 = new FileFormat(222, "Microsoft Project 98 Document");

        public static FileFormat FI_MSPROJECT2000 = new FileFormat(223, "Microsoft Project 2000 Document");

        public static FileFormat FI_MSPROJECT2002 = new FileFormat(224, "Microsoft Project 2002 Document");

        public static FileFormat FI_MSPROJECT2007 = new FileFormat(225, "Microsoft Project 2007 Document");

        public static FileFormat FI_LOTUSNOTESDB = new FileFormat(226, "Lotus Notes Database Format (Win32)");

        public static FileFormat FI_MSPROJECT2010 = new FileFormat(227, "Microsoft Project 2010 Document");

        public static FileFormat FI_ACCESS2000 = new FileFormat(228, "Microsoft Access 2000 Database Document");

        public static FileFormat FI_ACCESS2007 = new FileFormat(229, "Microsoft Access 2007 Database Format");

        public static FileFormat FI_ACCESSWEBDATABASE = new FileFormat(230, "Microsoft Access 2010 Web Database Document");

        public static FileFormat FI_ACCESS2007TEMPLATES = new FileFormat(231, "Microsoft Access 2007 Templates Database Format");

        public static FileFormat FI_MSPROJECT2013 = new FileFormat(232, "Microsoft Project 2013 Document");

        /// <summary>
        /// Last field of the first run, at 233. The next declaration jumps to 401, and no field
        /// here uses an id from 234 to 400.
        /// </summary>
        public static FileFormat FI_MSPROJECT2016 = new FileFormat(233, "Microsoft Project 2016 Document");

        /// <summary>
        /// FI_SEARCHTEXT begins a short run of five ids, 401 to 405, that ends with FI_SEARCHML30.
        /// </summary>
        public static FileFormat FI_SEARCHTEXT = new FileFormat(401, "Text Search Document");

        public static FileFormat FI_PSTF = new FileFormat(402, "Outlook Personal Folders (Unicode) Document");

        public static FileFormat FI_PST_2003 = new FileFormat(403, "Outlook Personal Folders (ANSI) Document");

        public static FileFormat FI_PAB_2002 = new FileFormat(404, "Outlook Personal Address Book (ANSI) Document");

        /// <summary>
        /// The search markup versions ascend with their ids: 3.0 is 405, 3.1 is 604, 3.2 is 806,
        /// 3.3 is 1601, 3.4 is 1606, 3.5 is 2005 and 2034, 3.6 is 2053, and v4.0 is 30801.
        /// Comparing these ids therefore orders them by version.
        /// </summary>
        public static FileFormat FI_SEARCHML30 = new FileFormat(405, "XML Search Document Format Version 3.0");

        /// <summary>
        /// Ids 600 to 605 form a run of six consecutive fields, from FI_YAHOOIM to
        /// FI_OUTLOOK_OFT_MAIL.
        /// </summary>
        public static FileFormat FI_YAHOOIM = new FileFormat(600, "Yahoo IM (Instant Messenger) Document");

        public static FileFormat FI_WORDXML2003 = new FileFormat(601, "Word XML 2003 Document Format");

        public static FileFormat FI_WORDXML12 = new FileFormat(602, "Word XML 2007 Document Format");

        public static FileFormat FI_STAROFFICEWRITER8 = new FileFormat(603, "OpenOffice 2 Writer Document");

        public static FileFormat FI_SEARCHML31 = new FileFormat(604, "XML Search Document Format Version 3.1");

        public static FileFormat FI_OUTLOOK_OFT_MAIL = new FileFormat(605, "Outlook (Mail) Document (OFT format)");

        /// <summary>
        /// Ids 803 to 806 form a run of four. The encrypted variant sits right after its plain
        /// entry here (803 then 804), unlike the 2010 pair further down, which are 19 apart (2001
        /// and 2020).
        /// </summary>
        public static FileFormat FI_WINWORD2007 = new FileFormat(803, "Microsoft Word 2007 Document");

        public static FileFormat FI_ENCRYPTED_WORD2007 = new FileFormat(804, "Microsoft Word 2007 Encrypted Document");

        public static FileFormat FI_WINWORDTEMPLATE2007 = new FileFormat(805, "Microsoft Word 2007 Template Document");

        public static FileFormat FI_SEARCHML32 = new FileFormat(806, "XML Search Document Format Version 3.2");

        /// <summary>
        /// FI_DRM_UNKNOWN starts 1200 to 1203. Further down the file, the DRM entries continue with
        /// 1204 and 1205, and also appear at 2261 and 2262.
        /// </summary>
        public static FileFormat FI_DRM_UNKNOWN = new FileFormat(1200, "DRM unknown Document");

        public static FileFormat FI_DRM_WORD = new FileFormat(1201, "DRM Word Document");

        public static FileFormat FI_DRM_WORD2007 = new FileFormat(1202, "DRM Word2007 Document");

        public static FileFormat FI_ORACLE_IRM = new FileFormat(1203, "Oracle IRM Document");

        /// <summary>
        /// FI_XMP's 1419 falls between FI_PDFA (1418) and FI_PDFA_2 (1420), which are declared much
        /// later. Entries with adjacent ids can therefore live far apart in the file.
        /// </summary>
        public static FileFormat FI_XMP = new FileFormat(1419, "XMP Document");

        /// <summary>
        /// From 1601 here, the ids rise by one through FI_KINGSOFTWRITER at 1615, fifteen fields in
        /// a row.
        /// </summary>
        public static FileFormat FI_SEARCHML33 = new FileFormat(1601, "XML Search Document Format Version 3.3");

        public static FileFormat FI_PHTML = new FileFormat(1602, "PHTML (Pervasive HTML, Palm PQA/ePOC/iMode-DoCoMo) Document");

        /// <summary>
        /// Shares its description with FI_STAROFFICEWRITER6 (187). Only the id 1603 or the field
        /// reference tells the two apart.
        /// </summary>
        public static FileFormat FI_OPENOFFICEWRITER1 = new FileFormat(1603, "OpenOffice 1 Writer Document");

        public static FileFormat FI_OPENOFFICEWRITER2 = new FileFormat(1604, "OpenOffice 2 Writer Document");

        public static FileFormat FI_SYMPHONYDOCUMENT = new FileFormat(1605, "Lotus Symphony Document Document");

        public static FileFormat FI_SEARCHML34 = new FileFormat(1606, "XML Search Document Format Version 3.4");

        /// <summary>
        /// The macro and macro-template variants take 1607 and 1608 here, while their plain
        /// counterparts FI_WINWORD2007 and FI_WINWORDTEMPLATE2007 take 803 and 805.
        /// </summary>
        public static FileFormat FI_WINWORD2007_MACRO = new FileFormat(1607, "Microsoft Word 2007 Macro Document");

        public static FileFormat FI_WINWORDTEMPLATE2007_MACRO = new FileFormat(1608, "Microsoft Word 2007 Macro Template Document");

        public static FileFormat FI_MSWORDPICTURE = new FileFormat(1609, "Microsoft Word Picture Document");

        public static FileFormat FI_XMPS = new FileFormat(1610, "Photoshop Project File (XMPS format)");

        public static FileFormat FI_OPENOFFICEWRITER3 = new FileFormat(1611, "OpenOffice 3 Writer Document");

        public static FileFormat FI_STAROFFICEWRITER9 = new FileFormat(1612, "StarOffice 9 Writer Document");

        public static FileFormat FI_ORACLEOPENOFFICEWRITER3 = new FileFormat(1613, "OpenOffice 3 (ORACLE) Writer Document");

        public static FileFormat FI_SAMSUNGJUNGUM = new FileFormat(1614, "Samsung Jungum (HWP) Document");

        public static FileFormat FI_KINGSOFTWRITER = new FileFormat(1615, "Kingsoft Writer (WPS) Document");

        /// <summary>
        /// From 2001 the ids rise by one through FI_WINWORD2013_MACRO at 2039. The next field,
        /// FI_WINWORDTEMPLATE2013_MACRO, jumps to 2050, so 2040 to 2049 are unused by these fields.
        /// </summary>
        public static FileFormat FI_WINWORD2010 = new FileFormat(2001, "Microsoft Word 2010 Document");

        /// <summary>
        /// The 2010 group is ordered plain, template, macro, macro template (2001 to 2004). The
        /// 2013 group (2037, 2038, 2039, 2050) and the 2016 group (2059 to 2062) use the same
        /// order, but only 2016 keeps the four ids consecutive.
        /// </summary>
        public static FileFormat FI_WINWORDTEMPLATE2010 = new FileFormat(2002, "Microsoft Word 2010 Template Document");

        public static FileFormat FI_WINWORD2010_MACRO = new FileFormat(2003, "Microsoft Word 2010 Macro Document");

        public static FileFormat FI_WINWORDTEMPLATE2010_MACRO = new FileFormat(2004, "Microsoft Word 2010 Macro Template Document");

        /// <summary>
        /// This and FI_SEARCHML35 (2034) both describe version 3.5. Code that needs the version
        /// from an id must treat 2005 and 2034 as equal.
        /// </summary>
        public static FileFormat FI_SEARCHML_LATEST = new FileFormat(2005, "XML Search Document Format Version 3.5");

        public static FileFormat FI_TRILLIAN_TEXT = new FileFormat(2006, "Trillian Text (Instant Messenger) Document");

        public static FileFormat FI_TRILLIAN_XML = new FileFormat(2007, "Trillian XML (Instant Messenger) Document");

        public static FileFormat FI_LIVEMESSENGER = new FileFormat(2008, "Live Messenger (Instant Messenger) Document");

        public static FileFormat FI_AOLMESSENGER = new FileFormat(2009, "AOL Messenger (Instant Messenger) Document");

        /// <summary>
        /// Inside 2010 to 2031, each MSG entry takes an even id and its OFT twin the next odd one
        /// (2010/2011 up to 2030/2031). FI_ENCRYPTED_WORD2010 (2020) and FI_EMLX (2021) interrupt
        /// the pairs without breaking this parity.
        /// </summary>
        public static FileFormat FI_OUTLOOK_MSG_APPT = new FileFormat(2010, "Outlook (Appt) Document (MSG format)");

        public static FileFormat FI_OUTLOOK_OFT_APPT = new FileFormat(2011, "Outlook (Appt) Document (OFT format)");

        public static FileFormat FI_OUTLOOK_MSG_JOURNAL = new FileFormat(2012, "Outlook (Journal) Document (MSG format)");

        public static FileFormat FI_OUTLOOK_OFT_JOURNAL = new FileFormat(2013, "Outlook (Journal) Document (OFT format)");

        public static FileFormat FI_OUTLOOK_MSG_CONTACT = new FileFormat(2014, "Outlook (Contact) Document (MSG format)");

        public static FileFormat FI_OUTLOOK_OFT_CONTACT = new FileFormat(2015, "Outlook (Contact) Document (OFT format)");

        public static FileFormat FI_OUTLOOK_MSG_NOTE = new FileFormat(2016, "Outlook (Note) Document (MSG format)");

        public static FileFormat FI_OUTLOOK_OFT_NOTE = new FileFormat(2017, "Outlook (Note) Document (OFT format)");

        public static FileFormat FI_OUTLOOK_MSG_TASK = new FileFormat(2018, "Outlook (Task) Document (MSG format)");

        public static FileFormat FI_OUTLOOK_OFT_TASK = new FileFormat(2019, "Outlook (Task) Document (OFT format)");

        /// <summary>
        /// Encrypted variant of FI_WINWORD2010. 2001 + 19 = 2020, an offset that does not recur:
        /// the 2007 pair are 803 and 804.
        /// </summary>
        public static FileFormat FI_ENCRYPTED_WORD2010 = new FileFormat(2020, "Microsoft Word 2010 Encrypted Document");

        public static FileFormat FI_EMLX = new FileFormat(2021, "EMLX Document");

        public static FileFormat FI_OUTLOOK_MSG_NDR = new FileFormat(2022, "Outlook (NDR) Document (MSG format)");

        public static FileFormat FI_OUTLOOK_OFT_NDR = new FileFormat(2023, "Outlook (NDR) Document (OFT format)");

        public static FileFormat FI_OUTLOOK_MSG_POST = new FileFormat(2024, "Outlook (Post) Document (MSG format)");

        public static FileFormat FI_OUTLOOK_OFT_POST = new FileFormat(2025, "Outlook (Post) Document (OFT format)");

        public static FileFormat FI_OUTLOOK_MSG_DISTLIST = new FileFormat(2026, "Outlook (Distribution List) Document (MSG format)");

        public static FileFormat FI_OUTLOOK_OFT_DISTLIST = new FileFormat(2027, "Outlook (Distribution List) Document (OFT format)");

        public static FileFormat FI_OUTLOOK_MSG_CDSMAIL = new FileFormat(2028, "Outlook (Cds Mail) Document (MSG format)");

        public static FileFormat FI_OUTLOOK_OFT_CDSMAIL = new FileFormat(2029, "Outlook (Cds Mail) Document (OFT format)");

        public static FileFormat FI_OUTLOOK_MSG_ODSMAIL = new FileFormat(2030, "Outlook (Ods Mail) Document (MSG format)");

        public static FileFormat FI_OUTLOOK_OFT_ODSMAIL = new FileFormat(2031, "Outlook (Ods Mail) Document (OFT format)");

        /// <summary>
        /// FI_IWORK_PAGES and its preview entry take 2032 and 2033. FI_IWORK13_PAGES is 2065 and
        /// its encrypted form 2091.
        /// </summary>
        public static FileFormat FI_IWORK_PAGES = new FileFormat(2032, "iWork Pages Document");

        public static FileFormat FI_IWORK_PAGES_PREVIEW = new FileFormat(2033, "iWork Pages Preview Document");

        public static FileFormat FI_SEARCHML35 = new FileFormat(2034, "XML Search Document Format Version 3.5");

        /// <summary>
        /// FI_SMIME (2035) and FI_SMIME_CLEAR (2036) are adjacent ids that describe the packed and
        /// unpacked forms as separate entries.
        /// </summary>
        public static FileFormat FI_SMIME = new FileFormat(2035, "Secure MIME (S/MIME) Document");

        public static FileFormat FI_SMIME_CLEAR = new FileFormat(2036, "Unpacked S/MIME Document");

        public static FileFormat FI_WINWORD2013 = new FileFormat(2037, "Microsoft Word 2013 Document");

        public static FileFormat FI_WINWORDTEMPLATE2013 = new FileFormat(2038, "Microsoft Word 2013 Template Document");

        public static FileFormat FI_WINWORD2013_MACRO = new FileFormat(2039, "Microsoft Word 2013 Macro Document");

        /// <summary>
        /// The ids resume at 2050 after 2039 and then rise by one to FI_IWORK13_PAGES at 2065.
        /// </summary>
        public static FileFormat FI_WINWORDTEMPLATE2013_MACRO = new FileFormat(2050, "Microsoft Word 2013 Macro Template Document");

        public static FileFormat FI_HTML5 = new FileFormat(2051, "HTML Document (Version 5 and later)");

        public static FileFormat FI_RAWTEXT = new FileFormat(2052, "Raw Text Document");

        public static FileFormat FI_SEARCHML36 = new FileFormat(2053, "XML Search Document Format Version 3.6");

        public static FileFormat FI_LIBREOFFICEWRITER3 = new FileFormat(2054, "LibreOffice 3 Writer Document");

        public static FileFormat FI_LIBREOFFICEWRITER4 = new FileFormat(2055, "LibreOffice 4 Writer Document");

        public static FileFormat FI_OLM2011 = new FileFormat(2056, "Outlook 2011 Document (OLM format)");

        public static FileFormat FI_APACHEOFFICEWRITER3 = new FileFormat(2057, "OpenOffice 3 (Apache) Writer Document");

        public static FileFormat FI_APACHEOFFICEWRITER4 = new FileFormat(2058, "OpenOffice 4 (Apache) Writer Document");

        /// <summary>
        /// The 2016 entries run 2059 to 2062, followed by the strict-XML 2013 and 2016 entries at
        /// 2063 and 2064. The strict-XML 2013 entry sits after the 2016 group in id order.
        /// </summary>
        public static FileFormat FI_WINWORD2016 = new FileFormat(2059, "Microsoft Word 2016 Document");

        public static FileFormat FI_WINWORDTEMPLATE2016 = new FileFormat(2060, "Microsoft Word 2016 Template Document");

        public static FileFormat FI_WINWORD2016_MACRO = new FileFormat(2061, "Microsoft Word 2016 Macro Document");

        public static FileFormat FI_WINWORDTEMPLATE2016_MACRO = new FileFormat(2062, "Microsoft Word 2016 Macro Template Document");

        public static FileFormat FI_STRICTXML_WINWORD2013 = new FileFormat(2063, "Microsoft Word 2013 (Strict XML) Document");

        public static FileFormat FI_STRICTXML_WINWORD2016 = new FileFormat(2064, "Microsoft Word 2016 (Strict XML) Document");

        /// <summary>
        /// Last of the 2050 to 2065 run. Its encrypted form FI_ENCRYPTED_IWORK13_PAGES is 2091,
        /// declared near the end of the class.
        /// </summary>
        public static FileFormat FI_IWORK13_PAGES = new FileFormat(2065, "iWork 2013 Pages Document");

        /// <summary>
        /// Starts a run from 2201 to 2217, seventeen fields whose descriptions mostly name
        /// spreadsheet formats.
        /// </summary>
        public static FileFormat FI_SYMPHONY1 = new FileFormat(2201, "Symphony 1.0 Spreadsheet Format (Lotus 1-2-3)");

        public static FileFormat FI_123R1 = new FileFormat(2202, "Lotus 1-2-3 Release 1 Spreadsheet Format");

        public static FileFormat FI_123R2 = new FileFormat(2203, "Lotus 1-2-3 Release 2 Spreadsheet Format");

        public static FileFormat FI_123R3 = new FileFormat(2204, "Lotus 1-2-3 Release 3 Spreadsheet Format");

        public static FileFormat FI_SMARTSHEET = new FileFormat(2205, "Lotus 1-2-3/M Spreadsheet Format");

        /// <summary>
        /// FI_EXCEL is 2206. Among fields named FI_EXCEL plus a version, ids ascend with the
        /// version: 3 is 2216, 4 is 2221, 5 is 2226, 97 is 2240, 2000 is 2248, 2002 is 2250, 2003
        /// is 2253, 2007 is 2258, 2010 is 2279, 2013 is 2291 and 2016 is 4096.
        /// </summary>
        public static FileFormat FI_EXCEL = new FileFormat(2206, "Microsoft Excel Workbook");

        public static FileFormat FI_ENABLESHEET = new FileFormat(2207, "Enable Spreadsheet Format (Windows)");

        public static FileFormat FI_WORKSSHEET = new FileFormat(2208, "MS Works Spreadsheet Format");

        public static FileFormat FI_VPPLANNER = new FileFormat(2209, "VP Planner Spreadsheet Format");

        public static FileFormat FI_TWIN = new FileFormat(2210, "TWIN Spreadsheet Format");

        public static FileFormat FI_SUPERCALC5 = new FileFormat(2211, "SuperCalc 5 Spreadsheet Format");

        /// <summary>
        /// The QUATTRO entries ascend with their version number through the class: 2212, 2222,
        /// 2224, 2229, 2230, 2231, 2235, 2246, 2247, 2249, 2252, 2255, 2272, 2287, 2298 and 4124
        /// for X7.
        /// </summary>
        public static FileFormat FI_QUATTROPRO = new FileFormat(2212, "Quattro Pro Spreadsheet Format (DOS)");

        public static FileFormat FI_QUATTRO = new FileFormat(2213, "Quattro Spreadsheet Format");

        public static FileFormat FI_PFS_PLAN = new FileFormat(2214, "PFS:Plan Spreadsheet Format");

        public static FileFormat FI_FIRSTCHOICE_SS = new FileFormat(2215, "First Choice Spreadsheet Format");

        public static FileFormat FI_EXCEL3 = new FileFormat(2216, "Excel 3 Spreadsheet Format");

        /// <summary>
        /// Ends the first spreadsheet run at 2217. FI_MACWORKSSS2 then takes 2219, so 2218 is
        /// unused by these fields.
        /// </summary>
        public static FileFormat FI_GENERIC_WKS = new FileFormat(2217, "Generic Spreadsheet Format");

        /// <summary>
        /// From 2219 the ids rise by one to FI_STAROFFICECALC8 at 2256, thirty-eight consecutive
        /// fields.
        /// </summary>
        public static FileFormat FI_MACWORKSSS2 = new FileFormat(2219, "WorkSS 2 Spreadsheet Format (Macintosh)");

        public static FileFormat FI_WINWORKSSS = new FileFormat(2220, "MS Works Spreadsheet Format (Windows)");

        public static FileFormat FI_EXCEL4 = new FileFormat(2221, "Excel 4 Spreadsheet Format");

        public static FileFormat FI_QUATTROPROWIN = new FileFormat(2222, "Quattro Pro Spreadsheet Format (Windows)");

        public static FileFormat FI_123R4 = new FileFormat(2223, "Symphony Spreadsheet Format (Lotus 1-2-3)");

        public static FileFormat FI_QUATTROPRO1J = new FileFormat(2224, "Quattro Pro 1/J Spreadsheet Format (DOS)");

        public static FileFormat FI_CEOSS = new FileFormat(2225, "CEO Spreadsheet Format");

        public static FileFormat FI_EXCEL5 = new FileFormat(2226, "Excel 5 Workbook");

        public static FileFormat FI_MULTIPLAN4 = new FileFormat(2227, "Multiplan 4 Spreadsheet Format");

        public static FileFormat FI_WINWORKSSS3 = new FileFormat(2228, "MS Works Spreadsheet Format 3 (Windows)");

        public static FileFormat FI_QUATTROPRO4 = new FileFormat(2229, "Quattro Pro 4 Spreadsheet Format (Windows)");

        public static FileFormat FI_QUATTROPRO5 = new FileFormat(2230, "Quattro Pro 5 Spreadsheet Format (Windows)");

        public static FileFormat FI_QUATTROPRO6 = new FileFormat(2231, "Quattro Pro 6 Spreadsheet Format (Windows)");

        /// <summary>
        /// FI_123R2OS2 and its chart entry take 2232 and 2233. Their descriptions differ only in
        /// naming the chart variant, so the id decides which is meant.
        /// </summary>
        public static FileFormat FI_123R2OS2 = new FileFormat(2232, "Lotus 1-2-3 Release 3.1+ for OS/2 Spreadsheet Format");

        public static FileFormat FI_123R2OS2CHART = new FileFormat(2233, "Lotus 1-2-3 Chart Format (ReleaseSpreadsheet Format 3.1+ for OS/2)");

        public static FileFormat FI_WINWORKSSS4 = new FileFormat(2234, "Microsoft Works Spreadsheet Format 4 (Windows)");

        public static FileFormat FI_QUATTROPRO7NB = new FileFormat(2235, "Quattro Pro 7 Notebook Format");

        public static FileFormat FI_QUATTROPRO7GR = new FileFormat(2236, "Quattro Pro 7 Graph Format");

        public static FileFormat FI_123R6 = new FileFormat(2237, "Lotus 1-2-3 Release 6 Spreadsheet Format");

        public static FileFormat FI_MACEXCEL4 = new FileFormat(2238, "Excel 4 (Excel Mac) Spreadsheet Format");

        public static FileFormat FI_MACEXCEL5 = new FileFormat(2239, "Excel Mac 5 Spreadsheet Format");

        /// <summary>
        /// FI_EXCEL97 at 2240 is followed by three workbook entries at 2241 to 2243, so the
        /// workbook and non-workbook forms of one version sit at different ids.
        /// </summary>
        public static FileFormat FI_EXCEL97 = new FileFormat(2240, "Excel 97 Spreadsheet Format");

        public static FileFormat FI_EXCEL3WORKBOOK = new FileFormat(2241, "Excel 3.0 Workbook");

        public static FileFormat FI_EXCEL4WORKBOOK = new FileFormat(2242, "Excel 4.0 Workbook");

        public static FileFormat FI_MACEXCEL4WORKBOOK = new FileFormat(2243, "Excel 4.0 Workbook (Macintosh)");

        public static FileFormat FI_REGMACEXCEL4WB = new FileFormat(2244, "Excel 4.0 Workbook (Windows)");

        public static FileFormat FI_123R9 = new FileFormat(2245, "Lotus 1-2-3 Release 9 Spreadsheet Format");

        public static FileFormat FI_QUATTROPRO8 = new FileFormat(2246, "Quattro Pro 8 Spreadsheet Format (Windows)");

        public static FileFormat FI_QUATTROPRO9NB = new FileFormat(2247, "Quattro Pro 9 Notebook Format");

        public static FileFormat FI_EXCEL2000 = new FileFormat(2248, "Excel 2000 Spreadsheet Format");

        public static FileFormat FI_QUATTROPRO10NB = new FileFormat(2249, "Quattro Pro 10 Notebook Format");

        public static FileFormat FI_EXCEL2002 = new FileFormat(2250, "Excel 2002 Spreadsheet Format");

        public static FileFormat FI_STAROFFICECALC52 = new FileFormat(2251, "OpenOffice Spreadsheet Document 5.2");

        public static FileFormat FI_QUATTROPRO11NB = new FileFormat(2252, "Quattro Pro 11 Notebook Format");

        public static FileFormat FI_EXCEL2003 = new FileFormat(2253, "Excel 2003 Spreadsheet Format");

        public static FileFormat FI_STAROFFICECALC6 = new FileFormat(2254, "OpenOffice Spreadsheet Document 6");

        public static FileFormat FI_QUATTROPRO12NB = new FileFormat(2255, "Quattro Pro 12 Notebook Format");

        /// <summary>
        /// Ends the 2219 run at 2256. FI_EXCEL2007 then takes 2258, so 2257 is unused by these
        /// fields.
        /// </summary>
        public static FileFormat FI_STAROFFICECALC8 = new FileFormat(2256, "OpenOffice Spreadsheet Document 8");

        /// <summary>
        /// The 2007 variants do not follow the layout of later years: base 2258, encrypted 2259,
        /// binary 2260, template 2267, macro 2268, template macro 2269, encrypted binary 2273 and
        /// add-in 2274, with unrelated entries in between.
        /// </summary>
        public static FileFormat FI_EXCEL2007 = new FileFormat(2258, "Excel 2007 Spreadsheet Format");

        public static FileFormat FI_ENCRYPTED_EXCEL2007 = new FileFormat(2259, "Excel 2007 Encrypted Spreadsheet Format");

        public static FileFormat FI_EXCEL2007_BINARY = new FileFormat(2260, "Excel 2007 Binary Spreadsheet Format");

        /// <summary>
        /// FI_DRM_EXCEL and FI_DRM_EXCEL2007 take 2261 and 2262, between the 1200 to 1205 DRM
        /// entries and the rest of the spreadsheet run.
        /// </summary>
        public static FileFormat FI_DRM_EXCEL = new FileFormat(2261, "DRM Excel Spreadsheet Format");

        public static FileFormat FI_DRM_EXCEL2007 = new FileFormat(2262, "DRM Excel 2007 Spreadsheet Format");

        public static FileFormat FI_MSWORKSSS6 = new FileFormat(2263, "Microsoft Works Spreadsheet 6 Document Format");

        public static FileFormat FI_OPENOFFICECALC1 = new FileFormat(2264, "OpenOffice Spreadsheet Document Format 1");

        public static FileFormat FI_OPENOFFICECALC2 = new FileFormat(2265, "OpenOffice Spreadsheet Document Format 2");

        public static FileFormat FI_SYMPHONYSPREADSHEET = new FileFormat(2266, "Lotus Symphony Spreadsheet Document Format");

        public static FileFormat FI_EXCELTEMPLATE2007 = new FileFormat(2267, "Excel 2007 Template Spreadsheet Format");

        public static FileFormat FI_EXCEL2007_MACRO = new FileFormat(2268, "Excel 2007 Macro Spreadsheet Format");

        public static FileFormat FI_EXCELTEMPLATE2007_MACRO = new FileFormat(2269, "Excel 2007 Template Macro Spreadsheet Format");

        /// <summary>
        /// FI_EXCELXML2003 is 2270 and FI_EXCELXML2007 2290. The XML forms of different years are
        /// twenty ids apart.
        /// </summary>
        public static FileFormat FI_EXCELXML2003 = new FileFormat(2270, "Excel 2003 XML Spreadsheet Format");

        /// <summary>
        /// This description matches FI_ORACLEOPENOFFICECALC3's text exactly (2277), so the
        /// description cannot distinguish the two.
        /// </summary>
        public static FileFormat FI_OPENOFFICECALC3 = new FileFormat(2271, "OpenOffice 3 (Oracle) Spreadsheet Document");

        public static FileFormat FI_QUATTROPROX4NB = new FileFormat(2272, "Quattro Pro X4 Notebook Format");

        public static FileFormat FI_ENCRYPTED_EXCEL2007_BINARY = new FileFormat(2273, "Excel 2007 Encrypted Binary Format");

        public static FileFormat FI_EXCEL2007_ADDINMACRO = new FileFormat(2274, "Excel 2007 Addin Macro Format");

        public static FileFormat FI_DIFSS = new FileFormat(2275, "Digitial Interchange Format Spreadsheet Format");

        public static FileFormat FI_STAROFFICECALC9 = new FileFormat(2276, "StarOffice Spreadsheet Document Format 9");

        public static FileFormat FI_ORACLEOPENOFFICECALC3 = new FileFormat(2277, "OpenOffice 3 (Oracle) Spreadsheet Document");

        public static FileFormat FI_KINGSOFTSPREADSHEETS = new FileFormat(2278, "KingSoft Spreadsheets (ET) Format");

        /// <summary>
        /// The 2010, 2013 and 2016 groups share one order: base, macro, template, template macro,
        /// add-in, binary. 2013 = 2010 + 12 (2279→2291 … 2284→2296), and 2016 = 2013 + 1805
        /// (2291→4096 … 2296→4101). The encrypted 2010 entries at 2285 and 2286 have no 2013 or
        /// 2016 counterpart.
        /// </summary>
        public static FileFormat FI_EXCEL2010 = new FileFormat(2279, "Excel 2010 Spreadsheet Format");

        public static FileFormat FI_EXCEL2010_MACRO = new FileFormat(2280, "Excel 2010 Macro Spreadsheet Format");

        public static FileFormat FI_EXCELTEMPLATE2010 = new FileFormat(2281, "Excel 2010 Template Spreadsheet Format");

        public static FileFormat FI_EXCELTEMPLATE2010_MACRO = new FileFormat(2282, "Excel 2010 Template Macro Spreadsheet Format");

        public static FileFormat FI_EXCEL2010_ADDINMACRO = new FileFormat(2283, "Excel 2010 Addin Macro Format");

        public static FileFormat FI_EXCEL2010_BINARY = new FileFormat(2284, "Excel 2010 Binary Spreadsheet Format");

        public static FileFormat FI_ENCRYPTED_EXCEL2010 = new FileFormat(2285, "Excel 2010 Encrypted Spreadsheet Format");

        public static FileFormat FI_ENCRYPTED_EXCEL2010_BINARY = new FileFormat(2286, "Excel 2010 Encrypted Binary Format");

        public static FileFormat FI_QUATTROPROX5NB = new FileFormat(2287, "Quattro Pro X5 Notebook Format");

        /// <summary>
        /// FI_IWORK_NUMBERS and its preview take 2288 and 2289. FI_IWORK13_NUMBERS is 4127 and its
        /// encrypted form 4128.
        /// </summary>
        public static FileFormat FI_IWORK_NUMBERS = new FileFormat(2288, "iWork Numbers Document");

        public static FileFormat FI_IWORK_NUMBERS_PREVIEW = new FileFormat(2289, "iWork Numbers Preview Document");

        public static FileFormat FI_EXCELXML2007 = new FileFormat(2290, "Excel 2007 XML Spreadsheet Format");

        public static FileFormat FI_EXCEL2013 = new FileFormat(2291, "Excel 2013 Spreadsheet Format");

        public static FileFormat FI_EXCEL2013_MACRO = new FileFormat(2292, "Excel 2013 Macro Spreadsheet Format");

        public static FileFormat FI_EXCELTEMPLATE2013 = new FileFormat(2293, "Excel 2013 Template Spreadsheet Format");

        public static FileFormat FI_EXCELTEMPLATE2013_MACRO = new FileFormat(2294, "Excel 2013 Template Macro Spreadsheet Format");

        public static FileFormat FI_EXCEL2013_ADDINMACRO = new FileFormat(2295, "Excel 2013 Addin Macro Format");

        public static FileFormat FI_EXCEL2013_BINARY = new FileFormat(2296, "Excel 2013 Binary Spreadsheet Format");

        /// <summary>
        /// FI_JSON_OISPREADSHEET is 2297. FI_JSON (1033) and FI_TEXT_LAYOUT_JSON (40034) are
        /// separate JSON-named entries.
        /// </summary>
        public static FileFormat FI_JSON_OISPREADSHEET = new FileFormat(2297, "JSON Spreadsheet Format");

        public static FileFormat FI_QUATTROPROX6NB = new FileFormat(2298, "Quattro Pro X6 Notebook Format");

        public static FileFormat FI_LIBREOFFICECALC3 = new FileFormat(2299, "LibreOffice 3 Spreadsheet Document");

        public static FileFormat FI_LIBREOFFICECALC4 = new FileFormat(2300, "LibreOffice 4 Spreadsheet Document");

        public static FileFormat FI_APACHEOFFICECALC3 = new FileFormat(2301, "OpenOffice 3 (Apache) Spreadsheet Document");

        /// <summary>
        /// Last of the 2258 run at 2302. The next declaration drops back to 401, which confirms
        /// that the file is not sorted by id.
        /// </summary>
        public static FileFormat FI_APACHEOFFICECALC4 = new FileFormat(2302, "OpenOffice 4 (Apache) Spreadsheet Document");

        /// <summary>
        /// From FI_BMP the ids rise by one to FI_PNG at 474, seventy-four fields in declaration
        /// order. FI_XDUMP then takes 476, so 475 is unused by these fields.
        /// </summary>
        public static FileFormat FI_BMP = new FileFormat(401, "BMP (Bitmap) Image Format");

        public static FileFormat FI_TIFF = new FileFormat(402, "TIFF (Tagged Image File Format) Format");

        public static FileFormat FI_PCX = new FileFormat(403, "PCX (Paintbrush Format) Format");

        public static FileFormat FI_GIF = new FileFormat(404, "GIF Image Format");

        public static FileFormat FI_EPSTIFF = new FileFormat(405, "EPS (Encapsulated PostScript) TIFF Format");

        public static FileFormat FI_CCITTGRP3 = new FileFormat(406, "CCITT Group 3 Format");

        public static FileFormat FI_MACPICT2 = new FileFormat(407, "MACPICT 2.0/Escher Object (Macintosh) Format");

        /// <summary>
        /// FI_WPG is 408, FI_WPG2 427, FI_WPG7 456 and FI_WPG10 507. For this prefix the ids ascend
        /// with the version in the name.
        /// </summary>
        public static FileFormat FI_WPG = new FileFormat(408, "WPG (WordPerfect Graphics Metafile) Format");

        public static FileFormat FI_WINDOWSMETA = new FileFormat(409, "Windows Metafile Format (WMF format)");

        public static FileFormat FI_LOTUSPIC = new FileFormat(410, "Lotus Pic Graphic Format");

        public static FileFormat FI_MACPICT1 = new FileFormat(411, "MACPICT 1.0 (Macintosh) Format");

        public static FileFormat FI_AMIDRAW = new FileFormat(412, "Ami Draw Format (Macintosh)");

        public static FileFormat FI_TARGA = new FileFormat(413, "TARGA Format");

        public static FileFormat FI_GEMIMG = new FileFormat(414, "GEM Paint (IMG) Format");

        public static FileFormat FI_OS2DIB = new FileFormat(415, "OS/2 DIB (Bitmap Array) Format");

        public static FileFormat FI_WINDOWSICON = new FileFormat(416, "Windows Icon Format	");

        public static FileFormat FI_WINDOWSCURSOR = new FileFormat(417, "Windows Cursor Format	");

        public static FileFormat FI_MICROGRAFX = new FileFormat(418, "Micrografx Format	");

        public static FileFormat FI_MACPAINT = new FileFormat(419, "MacPaint Format");

        /// <summary>
        /// The FI_CORELDRAW entries ascend with their version through the class: 2 is 420, 3 is
        /// 421, 4 is 437, 5 is 441, 6 is 483, 7 is 484, 8 is 497, 9 is 499, 10 is 554, 11 is 555,
        /// 12 is 1404 and X is 3211. Clip art (477) and the X template (3214) sit outside that
        /// sequence.
        /// </summary>
        public static FileFormat FI_CORELDRAW2 = new FileFormat(420, "CorelDrawPlusPlus / Windows Draw 2.0");

        public static FileFormat FI_CORELDRAW3 = new FileFormat(421, "CorelDrawPlusPlus / Windows Draw 3.0");

        public static FileFormat FI_HPGL = new FileFormat(422, "Hewlett-Packard Graphics Language (*.PLT) Format");

        public static FileFormat FI_HARVARDDOS3 = new FileFormat(423, "Harvard Graphics 3.0 for DOS Format");

        public static FileFormat FI_HARVARDDOS2 = new FileFormat(424, "Harvard Graphics 2.x for DOS Format");

        public static FileFormat FI_HARVARDDOS3PRS = new FileFormat(425, "Harvard Graphics 3.0 Presentation for DOS Format");

        public static FileFormat FI_FREELANCE = new FileFormat(426, "Lotus Freelance (PreFreelance for Windows95) Format");

        public static FileFormat FI_WPG2 = new FileFormat(427, "WPG (WordPerfect Graphics Metafile) 2.0 Graphic Format");

        public static FileFormat FI_CGM = new FileFormat(428, "Computer Graphics Metafile Format");

        /// <summary>
        /// Chart entries for versions 2.0, 3.0 and 4.0 take 429 to 431, and version 5 takes 436.
        /// </summary>
        public static FileFormat FI_EXCELCHART = new FileFormat(429, "Excel 2.0 Chart Format");

        public static FileFormat FI_EXCEL3CHART = new FileFormat(430, "Excel 3.0 Chart Format");

        public static FileFormat FI_EXCEL4CHART = new FileFormat(431, "Excel 4.0 Chart Format");

        public static FileFormat FI_CANDY4 = new FileFormat(432, "Candy 4.0 Format");

        public static FileFormat FI_HANAKO1 = new FileFormat(433, "Hanako Format");

        public static FileFormat FI_HANAKO2 = new FileFormat(434, "Hanako 2 Graphics Format");

        /// <summary>
        /// The JPEG-named entries are FI_JPEGFIF (435), FI_PROGRESSIVEJPEG (500), FI_JPEG2000
        /// (1405), FI_JPEG2000JPF (1410) and FI_JPEG2000MJ2 (1412). FI_TIFFANDJPG at 3194 also
        /// names JPEG.
        /// </summary>
        public static FileFormat FI_JPEGFIF = new FileFormat(435, "JPEG/JFIF Format");

        public static FileFormat FI_EXCEL5CHART = new FileFormat(436, "Excel 5 Chart Format");

        public static FileFormat FI_CORELDRAW4 = new FileFormat(437, "CorelDRAW / Windows Draw 4.0");

        /// <summary>
        /// PowerPoint-named graphic ids do not follow version order. 4.0 is 438, 3.0 is 440, 7.0 is
        /// 443, 97 is 482, 2000 is 501 and 2 is 506, so version comparisons cannot use these ids.
        /// </summary>
        public static FileFormat FI_POWERPOINT4 = new FileFormat(438, "PowerPoint 4.0 Graphic Format");

        public static FileFormat FI_DCX = new FileFormat(439, "CX Multipage PCX");

        public static FileFormat FI_POWERPOINT3 = new FileFormat(440, "PowerPoint 3.0 Graphic Format");

        public static FileFormat FI_CORELDRAW5 = new FileFormat(441, "CorelDRAW / Windows Draw 5.0");

        public static FileFormat FI_OS2METAFILE = new FileFormat(442, "OS/2 Meta File");

        public static FileFormat FI_POWERPOINT7 = new FileFormat(443, "PowerPoint 7.0 Graphic Format");

        public static FileFormat FI_DXFA = new FileFormat(444, "Contour Area Data File");

        public static FileFormat FI_DXFB = new FileFormat(445, "Contour Border Data File");

        public static FileFormat FI_DXB = new FileFormat(446, "Designer/DraftSite 2000 - Binary File");

        public static FileFormat FI_FREELANCE3 = new FileFormat(447, "Lotus Freelance 1/2/3 (Approaching)");

        public static FileFormat FI_POWERPOINTMAC3 = new FileFormat(448, "PowerPoint 3.0 (Macintosh) Graphic Format");

        public static FileFormat FI_POWERPOINTMAC4 = new FileFormat(449, "PowerPoint 4.0 (Macintosh) Graphic Format");

        public static FileFormat FI_PRESENTATIONS = new FileFormat(450, "Presentations for Windows Metafile");

        public static FileFormat FI_OS2WARPBMP = new FileFormat(451, "OS/2 Warp Bitmap");

        /// <summary>
        /// The AutoCad DWG ids do not follow version order. 12 is 452, 13 is 453, 14 is 488, 2000
        /// is 513, 2.5 is 514, 2.6 is 515, 9 is 516 and 10 is 517, then 2004 is 571, 2007 is 575,
        /// 2008 is 3098, 2010 is 3147 and 2013 is 3178. FI_AUTOCADDWG at 486 stands for the last
        /// supported version.
        /// </summary>
        public static FileFormat FI_AUTOCADDWG12 = new FileFormat(452, "AutoCad DWG 12 Format");

        public static FileFormat FI_AUTOCADDWG13 = new FileFormat(453, "AutoCad DWG 13 Format");

        public static FileFormat FI_ILLUSTRATOR = new FileFormat(454, "Macromedia/Adobe Illustrator 8.0 Format");

        public static FileFormat FI_PRESENTATIONS7 = new FileFormat(455, "Presentations for Windows 7.0");

        public static FileFormat FI_WPG7 = new FileFormat(456, "WPG (WordPerfect Graphics Metafile) 7.0 Graphic Format");

        /// <summary>
        /// FI_PDF is 457. The other PDF-named entries are 485, 510, 1418 and 1420, so one id does
        /// not cover every PDF variant.
        /// </summary>
        public static FileFormat FI_PDF = new FileFormat(457, "PDF (Portable Document Format) Format");

        public static FileFormat FI_FRAMEMAKER = new FileFormat(458, "Adobe FrameMaker Image Format");

        public static FileFormat FI_SUNRASTER = new FileFormat(459, "Sun Raster Format");

        public static FileFormat FI_AUTOSHADE = new FileFormat(460, "Autodesk AutoShade Rendering Format");

        public static FileFormat FI_KODAKPCD = new FileFormat(461, "Kodak PhotoCD Image Format");

        public static FileFormat FI_EXTPOWERPOINT4 = new FileFormat(462, "PowerPoint 4.0 Extended include the new native ppt4.0 graphic type	");

        public static FileFormat FI_EXTPOWERPOINTMAC4 = new FileFormat(463, "PowerPoint 4.0 (Macintosh) Extended include the new native	ppt4.0 graphic type");

        public static FileFormat FI_ENHWINDOWSMETA = new FileFormat(464, "Enhanced Windows Metafile (EMF format)");

        public static FileFormat FI_GEM = new FileFormat(465, "GEM Vector Image Format");

        public static FileFormat FI_POWERPOINTMACB3 = new FileFormat(466, "PowerPoint 3.0 (Big Endian Macintosh) Graphic Format");

        public static FileFormat FI_POWERPOINTMACB4 = new FileFormat(467, "PowerPoint 4.0 (Big Endian Macintosh) Graphic Format");

        public static FileFormat FI_HARVARDWINDOWS = new FileFormat(468, "Harvard Graphics Chart for Windows Format");

        public static FileFormat FI_IGES = new FileFormat(469, "IGES Drawing Exchange Format");

        public static FileFormat FI_IBMPIF = new FileFormat(470, "IBM Presentation Interchange Format");

        public static FileFormat FI_XBITMAP = new FileFormat(471, "X11 Bitmap");

        public static FileFormat FI_XPIXMAP = new FileFormat(472, "X11 Pixmap");

        public static FileFormat FI_CALSRASTER = new FileFormat(473, "CALS Raster Exchange Format");

        /// <summary>
        /// Last field of the 401 run. The next id in declaration order is 476.
        /// </summary>
        public static FileFormat FI_PNG = new FileFormat(474, "PNG Format");

        /// <summary>
        /// From 476 the ids rise by one through FI_JBIG2 at 529, fifty-four consecutive fields.
        /// </summary>
        public static FileFormat FI_XDUMP = new FileFormat(476, "X Screen Dump Format");

        public static FileFormat FI_CORELDRAWCLIPART = new FileFormat(477, "CorelDRAW! Clip Art Format");

        public static FileFormat FI_HPGALLERY = new FileFormat(478, "HP Windows Gallery Clipart Format");

        public static FileFormat FI_GDF = new FileFormat(479, "IDEAS GDF File Format");

        public static FileFormat FI_DESIGNER = new FileFormat(480, "Designer/DraftSite 3 - Drawing Format");

        public static FileFormat FI_POSTSCRIPT = new FileFormat(481, "PostScript PS Format");

        public static FileFormat FI_POWERPOINT97 = new FileFormat(482, "Power Point 97+ Native Graphic Format");

        public static FileFormat FI_CORELDRAW6 = new FileFormat(483, "CorelDRAW!/Presentations for Windows 6.0");

        public static FileFormat FI_CORELDRAW7 = new FileFormat(484, "CorelDRAW!/Presentations for Windows 7.0");

        public static FileFormat FI_PDFMACBIN = new FileFormat(485, "PDF Format with MAC Binary Encoding");

        public static FileFormat FI_AUTOCADDWG = new FileFormat(486, "AutoCad DWG (Last Version Supported) Format");

        /// <summary>
        /// The Visio ids do not follow version order: 4.0 is 487, 5.0 is 496, 6.0 is 498, 3.0 is
        /// 508 and 2003 is 562. The 2013 entries are at 3180 to 3185, and FI_XML_VISIO is at 3015.
        /// </summary>
        public static FileFormat FI_VISIO4 = new FileFormat(487, "Visio 4.0 Drawing File Format");

        public static FileFormat FI_AUTOCADDWG14 = new FileFormat(488, "AutoCad DWG 14 Format");

        public static FileFormat FI_PBM = new FileFormat(489, "Portable Bitmap");

        public static FileFormat FI_PGM = new FileFormat(490, "Portable Graymap");

        public static FileFormat FI_PPM = new FileFormat(491, "Portable Pixmap");

        /// <summary>
        /// FI_ADOBEPHOTOSHOP is 492 and FI_ADOBEPHOTOSHOP_PSB 3169. FI_XMPS at 1610 also names a
        /// Photoshop project in its description.
        /// </summary>
        public static FileFormat FI_ADOBEPHOTOSHOP = new FileFormat(492, "Adobe Photoshop 3.0 Format");

        public static FileFormat FI_POWERPOINT9597 = new FileFormat(493, "Power Point 95/97 OLE Graphic Format");

        public static FileFormat FI_PAINTSHOPPRO = new FileFormat(494, "Paint Shop Pro Format (PSP)");

        public static FileFormat FI_FLASHPIX = new FileFormat(495, "FlashPix Format (for Photo CD era)");

        public static FileFormat FI_VISIO5 = new FileFormat(496, "Visio 5.0 Drawing File Format");

        public static FileFormat FI_CORELDRAW8 = new FileFormat(497, "CorelDRAW!/Presentations for Windows 9.x");

        public static FileFormat FI_VISIO6 = new FileFormat(498, "Visio 6.0 Drawing File Format");

        public static FileFormat FI_CORELDRAW9 = new FileFormat(499, "CorelDRAW!/Presentations for Windows 9.x");

        public static FileFormat FI_PROGRESSIVEJPEG = new FileFormat(500, "Progressive JPEG/JFIF Format");

        public static FileFormat FI_POWERPOINT2000 = new FileFormat(501, "Power Point 2000 Native Graphic Format");

        public static FileFormat FI_DGN = new FileFormat(502, "Microstation/IntelliCAD DGN V7 Format");

        public static FileFormat FI_BMP5 = new FileFormat(503, "BMP (Bitmap) Version 5 Image Format");

        public static FileFormat FI_WBMP = new FileFormat(504, "WBMP (Wireless Bitmap) for WAP");

        public static FileFormat FI_MIFFG = new FileFormat(505, "MIFF translate to graphic");

        public static FileFormat FI_POWERPOINT2 = new FileFormat(506, "PowerPoint 2 Graphic Format");

        public static FileFormat FI_WPG10 = new FileFormat(507, "WPG (WordPerfect Graphics Metafile) 10 Graphic Format");

        public static FileFormat FI_VISIO3 = new FileFormat(508, "Visio 3.0 Drawing File Format");

        public static FileFormat FI_DESIGNER7 = new FileFormat(509, "AutoCAD Designer 7 File Format");

        /// <summary>
        /// FI_PDFIMAGE (510) is a separate entry from FI_PDF (457), so checks meant to catch either
        /// must list both.
        /// </summary>
        public static FileFormat FI_PDFIMAGE = new FileFormat(510, "PDF Content Image Format");

        public static FileFormat FI_STAROFFICEIMPRESS52 = new FileFormat(511, "OpenOffice 5.2 Impress Format");

        public static FileFormat FI_ILLUSTRATOR9 = new FileFormat(512, "Illustrator Format (Adobe Illustrator File)");

        public static FileFormat FI_AUTOCADDWG2000 = new FileFormat(513, "AutoCad DWG 2000 Format");

        public static FileFormat FI_AUTOCADDWG2DOT5 = new FileFormat(514, "AutoCad DWG 2.5 Format");

        public static FileFormat FI_AUTOCADDWG2DOT6 = new FileFormat(515, "AutoCad DWG 2.6 Format");

        public static FileFormat FI_AUTOCADDWG9 = new FileFormat(516, "AutoCad DWG 9 Format");

        public static FileFormat FI_AUTOCADDWG10 = new FileFormat(517, "AutoCad DWG 10 Format");

        public static FileFormat FI_QUARKEXP_MAC30 = new FileFormat(518, "XPress/Mac 3.0 (PICT2 w/ color) Format");

        public static FileFormat FI_QUARKEXP_MAC31 = new FileFormat(519, "XPress/Mac 3.1 (PICT2 w/ color) Format");

        public static FileFormat FI_QUARKEXP_MAC32 = new FileFormat(520, "XPress/Mac 3.2 (PICT2 w/ color) Format");

        public static FileFormat FI_QUARKEXP_MAC33 = new FileFormat(521, "XPress/Mac 3.3 (PICT2 w/ color) Format");

        public static FileFormat FI_QUARKEXP_MAC40 = new FileFormat(522, "XPress/Mac 4.0 (PICT2 w/ color) Format");

        public static FileFormat FI_QUARKEXP_WIN33 = new FileFormat(523, "XPress/Win 3.3 (WMF w/color & embedded images) Format");

        public static FileFormat FI_QUARKEXP_WIN40 = new FileFormat(524, "XPress/Win 4.0 (WMF w/color & embedded images) Format");

        public static FileFormat FI_QUARKEXP_WIN50 = new FileFormat(525, "XPress/Win 5.0 (WMF w/color & embedded images) Format");

        public static FileFormat FI_EXPORTIMAGE = new FileFormat(526, "General export file w/embedded images support");

        public static FileFormat FI_STAROFFICEDRAW6 = new FileFormat(527, "OpenOffice 6.0 Drawing Format");

        public static FileFormat FI_STAROFFICEIMPRESS6 = new FileFormat(528, "OpenOffice 6.0 Impress Format");

        /// <summary>
        /// Last of the 476 run at 529. The next field jumps to 554, so 530 to 553 are unused by
        /// these fields.
        /// </summary>
        public static FileFormat FI_JBIG2 = new FileFormat(529, "JBIG2 Format");

        /// <summary>
        /// After 529 the ids come in small clusters: 554 and 555, 562, 569 to 575, then 607 to 609.
        /// </summary>
        public static FileFormat FI_CORELDRAW10 = new FileFormat(554, "CorelDRAW!/Presentations for Windows 10");

        public static FileFormat FI_CORELDRAW11 = new FileFormat(555, "CorelDRAW!/Presentations for Windows 11");

        public static FileFormat FI_VISIO2003 = new FileFormat(562, "Visio 2003 Drawing File Format");

        public static FileFormat FI_STAROFFICEDRAW8 = new FileFormat(569, "OpenOffice 8.0 Drawing Format");

        public static FileFormat FI_STAROFFICEIMPRESS8 = new FileFormat(570, "OpenOffice 8.0 Impress Format");

        public static FileFormat FI_AUTOCADDWG2004 = new FileFormat(571, "AutoCad DWG 2004 Format");

        /// <summary>
        /// FI_POWERPOINT2007 is 572 and its encrypted form 574, while the 2007 template, macro and
        /// slide-show variants sit at 3121 to 3125.
        /// </summary>
        public static FileFormat FI_POWERPOINT2007 = new FileFormat(572, "Power Point 2007 Native Graphic Format");

        public static FileFormat FI_MICROSOFT_XPS = new FileFormat(573, "Microsoft XPS Document");

        public static FileFormat FI_ENCRYPTED_PPT2007 = new FileFormat(574, "Power Point 2007 Native Encrypted Graphic Format");

        public static FileFormat FI_AUTOCADDWG2007 = new FileFormat(575, "AutoCad DWG 2007 Format");

        public static FileFormat FI_OS2V2BMP = new FileFormat(607, "OS/2 V2 BMP (Bitmap Array) Format");

        public static FileFormat FI_SVM = new FileFormat(608, "StarDraw Vector Format");

        public static FileFormat FI_EFAX = new FileFormat(609, "eFax (Electronic File Format used for faxing) Image Format");

        /// <summary>
        /// Continues the DRM ids after 1200 to 1203 with 1204 and 1205, even though those earlier
        /// fields are declared far above.
        /// </summary>
        public static FileFormat FI_DRM_POWERPOINT = new FileFormat(1204, "DRM PowerPoint Document");

        public static FileFormat FI_DRM_POWERPOINT2007 = new FileFormat(1205, "DRM PowerPoint2007 Document");

        /// <summary>
        /// From 1403 to 1420 the ids climb with gaps at 1406, 1408, 1409 and 1411. 1419 belongs to
        /// FI_XMP, declared near the top.
        /// </summary>
        public static FileFormat FI_AUTODESK_DWF = new FileFormat(1403, "Autodesk DWF Document");

        public static FileFormat FI_CORELDRAW12 = new FileFormat(1404, "CorelDRAW!/Presentations for Windows 12");

        public static FileFormat FI_JPEG2000 = new FileFormat(1405, "JPEG2000 Format");

        public static FileFormat FI_ADOBEINDESIGN = new FileFormat(1407, "Adobe InDesign Document");

        public static FileFormat FI_JPEG2000JPF = new FileFormat(1410, "JPEG2000 Format (JPF)");

        public static FileFormat FI_JPEG2000MJ2 = new FileFormat(1412, "JPEG2000 Format (MJ2)");

        public static FileFormat FI_WPINFORMS1 = new FileFormat(1413, "Presentations Informs 1 Document");

        public static FileFormat FI_SNAPSHOTTEXT = new FileFormat(1414, "Snapshot Formatted Text Document");

        public static FileFormat FI_SNAPSHOTBMP = new FileFormat(1415, "Snapshot Image (Bitmapped) Document");

        public static FileFormat FI_ICF = new FileFormat(1416, "ICF Image Format");

        public static FileFormat FI_ESCHER = new FileFormat(1417, "Escher Graphic Format");

        public static FileFormat FI_PDFA = new FileFormat(1418, "PDF with PDFA conformance + XMP");

        public static FileFormat FI_PDFA_2 = new FileFormat(1420, "PDF with PDFA 2 conformance + XMP");

        /// <summary>
        /// The media entries take 701 to 729 with no gap, twenty-nine fields, yet they are declared
        /// after ids in the 1400s.
        /// </summary>
        public static FileFormat FI_RIFFWAVE = new FileFormat(701, "Riff Wave Format");

        public static FileFormat FI_RIFFAVI = new FileFormat(702, "Riff Avi Format");

        public static FileFormat FI_MIDI = new FileFormat(703, "Midi Format");

        public static FileFormat FI_DIRECTOR = new FileFormat(704, "Director Format");

        public static FileFormat FI_FLASH6 = new FileFormat(705, "Flash 6");

        public static FileFormat FI_QUICKTIME = new FileFormat(706, "QuickTime");

        /// <summary>
        /// The ID3-named entries take 707 to 710. Two carry an MP3 prefix and two do not, so they
        /// are four separate ids.
        /// </summary>
        public static FileFormat FI_MP3_ID31 = new FileFormat(707, "MP3 ID3.1");

        public static FileFormat FI_MP3_ID32 = new FileFormat(708, "MP3 ID3.2");

        public static FileFormat FI_ID31 = new FileFormat(709, "ID3.1");

        public static FileFormat FI_ID32 = new FileFormat(710, "ID3.2");

        public static FileFormat FI_MP3 = new FileFormat(711, "MP3");

        public static FileFormat FI_MPGAV1L1 = new FileFormat(712, "MPGA V1L1");

        public static FileFormat FI_MPGAV1L2 = new FileFormat(713, "MPGA V1L2");

        public static FileFormat FI_MPGAV2L1 = new FileFormat(714, "MPGA V2L1");

        public static FileFormat FI_MPGAV2L2 = new FileFormat(715, "MPGA V2L2");

        public static FileFormat FI_MPGAV2L3 = new FileFormat(716, "MPGA V2L3");

        public static FileFormat FI_ASF = new FileFormat(717, "ASF");

        public static FileFormat FI_WMV = new FileFormat(718, "WMV");

        public static FileFormat FI_WMA = new FileFormat(719, "WMA");

        public static FileFormat FI_DVR_MS = new FileFormat(720, "DVR-MS");

        public static FileFormat FI_REALMEDIA = new FileFormat(721, "Real Media");

        public static FileFormat FI_MPEG1 = new FileFormat(722, "MPEG1");

        public static FileFormat FI_MPEG2 = new FileFormat(723, "MPEG2");

        public static FileFormat FI_ISOBASEMEDIAFILE = new FileFormat(724, "IsoBaseMediaFile");

        public static FileFormat FI_MPEG4 = new FileFormat(725, "MPEG4");

        public static FileFormat FI_MPEG7 = new FileFormat(726, "MPEG7");

        public static FileFormat FI_RIFF = new FileFormat(727, "RIFF");

        /// <summary>
        /// FI_FLASH6 is 705, while FI_FLASH9 and FI_FLASH10 are 728 and 729.
        /// </summary>
        public static FileFormat FI_FLASH9 = new FileFormat(728, "Flash 9");

        public static FileFormat FI_FLASH10 = new FileFormat(729, "Flash 10");

        /// <summary>
        /// From 1001 the ids rise by one through FI_JAVACLASS at 1017, seventeen fields. The next
        /// field takes 1021, so 1018 to 1020 are unused by these fields.
        /// </summary>
        public static FileFormat FI_EXECUTABLE = new FileFormat(1001, "Exe");

        public static FileFormat FI_COM = new FileFormat(1002, "Com");

        public static FileFormat FI_ZIP = new FileFormat(1003, "Zip");

        public static FileFormat FI_ZIPEXE = new FileFormat(1004, "Zip Exe");

        public static FileFormat FI_ARC = new FileFormat(1005, "Arc");

        public static FileFormat FI_BINDER = new FileFormat(1006, "Binder");

        public static FileFormat FI_UNIXCOMP = new FileFormat(1007, "Unix Compress");

        public static FileFormat FI_TAR = new FileFormat(1008, "tar");

        public static FileFormat FI_ENVOY = new FileFormat(1009, "Envoy");

        public static FileFormat FI_QUICKFINDER = new FileFormat(1010, "Quickfinder");

        public static FileFormat FI_WINCLIPFILE = new FileFormat(1011, "Windows Clip File");

        public static FileFormat FI_ENVOY7 = new FileFormat(1012, "Envoy 7");

        public static FileFormat FI_STUFFIT = new FileFormat(1013, "Stuffit");

        public static FileFormat FI_LZH = new FileFormat(1014, "Lzh");

        public static FileFormat FI_LZH_SFX = new FileFormat(1015, "Lzh Sfx");

        public static FileFormat FI_GZIP = new FileFormat(1016, "Gzip");

        public static FileFormat FI_JAVACLASS = new FileFormat(1017, "Java Class");

        /// <summary>
        /// From 1021 the ids rise by one to FI_MSONENOTEPACKAGE at 1028.
        /// </summary>
        public static FileFormat FI_MBOX = new FileFormat(1021, "MBox mail format");

        public static FileFormat FI_NSF6 = new FileFormat(1022, "Lotus Notes 6/7 Mailbox");

        public static FileFormat FI_ENCRYPTED_UNKNOWNMSFTOFFICEDOC = new FileFormat(1023, "Microsoft Office Encrypted Document");

        public static FileFormat FI_MSCAB = new FileFormat(1024, "Microsoft Cabinet");

        public static FileFormat FI_RAR = new FileFormat(1025, "RAR");

        public static FileFormat FI_RAREXE = new FileFormat(1026, "RAR Exe");

        public static FileFormat FI_MICROSOFTINFOPATH = new FileFormat(1027, "Microsoft InfoPath");

        public static FileFormat FI_MSONENOTEPACKAGE = new FileFormat(1028, "Microsoft OneNote 2010/2013+ Package");

        /// <summary>
        /// FI_WPL's 1131 is declared between 1028 and 1034, and the run then resumes out of order
        /// with 1034, 1035 and 1029 to 1033. Any listing that must follow id order has to sort
        /// instead of using declaration order.
        /// </summary>
        public static FileFormat FI_WPL = new FileFormat(1131, "Lotus Notes Mail Message");

        public static FileFormat FI_7Z = new FileFormat(1034, "7z Archive");

        public static FileFormat FI_7ZEXE = new FileFormat(1035, "7z Exe");

        /// <summary>
        /// The four ONENOTE entries here take 1029 to 1032, after the 7z entries at 1034 and 1035
        /// in declaration order. FI_MSONENOTEPACKAGE (1028) and FI_MSONENOTEHTTP (1039) belong to
        /// the same name family.
        /// </summary>
        public static FileFormat FI_MSONENOTETOC = new FileFormat(1029, "MS ONENOTE TOC");

        public static FileFormat FI_MSONENOTE = new FileFormat(1030, "MS ONENOTE Notebook");

        public static FileFormat FI_MSONENOTETOC_SOAP = new FileFormat(1031, "MS ONENOTE TOC from SOAP");

        public static FileFormat FI_MSONENOTESECTION_SOAP = new FileFormat(1032, "MS ONENOTE SECTION from SOAP");

        public static FileFormat FI_JSON = new FileFormat(1033, "JSON");

        /// <summary>
        /// The description reads as text about returned information rather than a format name, so
        /// code that shows descriptions to users will show this sentence as it stands.
        /// </summary>
        public static FileFormat FI_METRICSJSON = new FileFormat(1036, "Returns format information for all Search DMS formats supported and not password locked in Chunker's shared library");

        public static FileFormat FI_PASSWORDJSON = new FileFormat(1037, "Returns password locked JSON container with privilege information");

        /// <summary>
        /// FI_OST_2013 is 1038 and FI_MSONENOTEHTTP 1039, which finishes the 1036 to 1039 cluster.
        /// </summary>
        public static FileFormat FI_OST_2013 = new FileFormat(1038, "Outlook 2013 Document (OST format)");

        public static FileFormat FI_MSONENOTEHTTP = new FileFormat(1039, "MS ONENOTE HTTP format");

        /// <summary>
        /// 1998 and 1999 sit just below FI_CATEST at 2000, and that neighbour is declared after
        /// FI_NULL.
        /// </summary>
        public static FileFormat FI_CHUNKERBINARY = new FileFormat(1998, "Chunker Binary (.cbin) Encapsulation");

        public static FileFormat FI_TESTQUEUE = new FileFormat(1999, "Test Queue (.sbf) Document");

        /// <summary>
        /// Carries 0, the lowest id among these fields, and is declared among entries in the 1998
        /// to 3000 range. The description spells out where the entry is meant to be passed.
        /// </summary>
        public static FileFormat FI_NULL = new FileFormat(0, "Use this value when calling any IIndyServices session method that takes a FileFormat.");

        public static FileFormat FI_CATEST = new FileFormat(2000, "ca test (used for ALT testing only) Document");

        public static FileFormat FI_CHUNKEROUTPUTTEST = new FileFormat(2499, "Chunker Output Test (Used for testing outputs only)");

        /// <summary>
        /// From 3000 the ids rise by one through FI_DXL_MAILRULE at 3020, twenty-one fields.
        /// </summary>
        public static FileFormat FI_DEFAULT = new FileFormat(3000, "Default Document Format (for use with read options)");

        public static FileFormat FI_PASSTHROUGH = new FileFormat(3001, "Passthrough Document");

        /// <summary>
        /// FI_ANY and FI_NONE have identical descriptions, so only their ids, 3002 and 3003, or the
        /// field references separate them.
        /// </summary>
        public static FileFormat FI_ANY = new FileFormat(3002, "Not used");

        public static FileFormat FI_NONE = new FileFormat(3003, "Not used");

        /// <summary>
        /// FI_UNKNOWN is 3004. It is a distinct entry from FI_WPFUNKNOWN (95) and FI_DRM_UNKNOWN
        /// (1200).
        /// </summary>
        public static FileFormat FI_UNKNOWN = new FileFormat(3004, "Unknown Document");

        public static FileFormat FI_XML_ANY = new FileFormat(3005, "Any XML Document");

        /// <summary>
        /// The number in a field name and the version in its description differ. FI_XML_FLEXIONDOC4
        /// (3009) describes 3.1 and FI_XML_FLEXIONDOC5 (3010) describes 5.0, so version logic must
        /// read the description or keep a table.
        /// </summary>
        public static FileFormat FI_XML_FLEXIONDOC = new FileFormat(3006, "FlexionDoc flat XML structural schem Document");

        public static FileFormat FI_XML_FLEXIONDOC2 = new FileFormat(3007, "FlexionDoc 2 flat XML structural schema Document");

        public static FileFormat FI_XML_FLEXIONDOC3 = new FileFormat(3008, "FlexionDoc 3 flat XML structural schema Document");

        public static FileFormat FI_XML_FLEXIONDOC4 = new FileFormat(3009, "FlexionDoc 3.1 flat XML structural schema Document");

        public static FileFormat FI_XML_FLEXIONDOC5 = new FileFormat(3010, "FlexionDoc 5.0 flat XML structural schema Document");

        public static FileFormat FI_XML_FLEXIONDOC5_1 = new FileFormat(3011, "FlexionDoc 5.1 flat XML structural schema Document");

        /// <summary>
        /// FI_XML_DXL at 3012 sits between the 5.1 and 5.2 entries, and the other DXL entries take
        /// 3017 to 3020.
        /// </summary>
        public static FileFormat FI_XML_DXL = new FileFormat(3012, "Lotus DXL document");

        public static FileFormat FI_XML_FLEXIONDOC5_2 = new FileFormat(3013, "FlexionDoc 5.2 flat XML structural schema Document");

        public static FileFormat FI_XML_ADOBEINX = new FileFormat(3014, "Adobe InDesign Document");

        public static FileFormat FI_XML_VISIO = new FileFormat(3015, "VIsio XML Document");

        /// <summary>
        /// FI_ML at 3016 falls between the DXL-named ids 3012 and 3017.
        /// </summary>
        public static FileFormat FI_ML = new FileFormat(3016, "Exact representation of the incoming document as markup");

        public static FileFormat FI_DXL_MAILARCHIVE = new FileFormat(3017, "Lotus Notes 5/6 formatted for IDOL ML import");

        public static FileFormat FI_DXL_MAILMESSAGE = new FileFormat(3018, "Lotus Notes 5/6/7 message");

        public static FileFormat FI_DXL_GENERIC = new FileFormat(3019, "Lotus Notes 5/6 generic document");

        public static FileFormat FI_DXL_MAILRULE = new FileFormat(3020, "Lotus Notes 6/7 mail rule");

        /// <summary>
        /// The ids jump from 3020 to 3042 here. The FLEXIONDOC entries continue at 3042, 3044 and
        /// 3046 to 3048, with FI_XML_OPENDOCUMENT_1_0 at 3043 in between.
        /// </summary>
        public static FileFormat FI_XML_FLEXIONDOC5_3 = new FileFormat(3042, "FlexionDoc 5.3 flat XML structural schema Document");

        public static FileFormat FI_XML_OPENDOCUMENT_1_0 = new FileFormat(3043, "OpenDocument 1.0 XML structural schema Document");

        public static FileFormat FI_XML_FLEXIONDOC5_4 = new FileFormat(3044, "FlexionDoc 5.4 flat XML structural schema Document");

        public static FileFormat FI_XML_FLEXIONDOC_LATEST = new FileFormat(3045, "FlexionDoc Latest flat XML structural schema Document");

        public static FileFormat FI_XML_FLEXIONDOC5_5 = new FileFormat(3046, "FlexionDoc 5.5 flat XML structural schema Document");

        public static FileFormat FI_XML_FLEXIONDOC5_6 = new FileFormat(3047, "FlexionDoc 5.6 flat XML structural schema Document");

        public static FileFormat FI_XML_FLEXIONDOC5_7 = new FileFormat(3048, "FlexionDoc 5.7 flat XML structural schema Document");

        /// <summary>
        /// FI_XML_BITFORM closes the 3042 cluster at 3049. The next field jumps to 3098.
        /// </summary>
        public static FileFormat FI_XML_BITFORM = new FileFormat(3049, "OISXML Bitform XML Document");

        /// <summary>
        /// FI_AUTOCADDWG2008 is 3098, far from the other DWG ids in the 400s and 500s.
        /// </summary>
        public static FileFormat FI_AUTOCADDWG2008 = new FileFormat(3098, "AutoCad DWG 2008 Format");

        public static FileFormat FI_PUBLISHER2003 = new FileFormat(3099, "Excel 2003 Spreadsheet Format");

        public static FileFormat FI_PUBLISHER2007 = new FileFormat(3100, "Publisher 2007 Spreadsheet Format");

        /// <summary>
        /// The impress and draw entries use two layouts. 3114 to 3118 lists impress 1, impress 2, a
        /// presentation entry, draw 1 and draw 2. 3186 to 3193 alternates impress and draw per
        /// version, e.g. FI_LIBREOFFICEIMPRESS3 3186, FI_LIBREOFFICEDRAW3 3187.
        /// </summary>
        public static FileFormat FI_OPENOFFICEIMPRESS1 = new FileFormat(3114, "OpenOffice 1 Impress Document");

        public static FileFormat FI_OPENOFFICEIMPRESS2 = new FileFormat(3115, "OpenOffice 2 Impress Document");

        public static FileFormat FI_SYMPHONYPRESENTATION = new FileFormat(3116, "Lotus Symphony Presentation Document");

        public static FileFormat FI_OPENOFFICEDRAW1 = new FileFormat(3117, "OpenOffice 1 Draw Document");

        public static FileFormat FI_OPENOFFICEDRAW2 = new FileFormat(3118, "OpenOffice 2 Draw Document");

        /// <summary>
        /// The 2007 variants take 3121 to 3125 in the order template, macro, template macro, slide
        /// show, slide-show macro. This differs from the later groups, which put the base entry
        /// first and the plain macro fifth.
        /// </summary>
        public static FileFormat FI_POWERPOINTTEMPLATE2007 = new FileFormat(3121, "PowerPoint 2007 Template Graphic Format");

        public static FileFormat FI_POWERPOINT2007_MACRO = new FileFormat(3122, "PowerPoint 2007 Macro Graphic Format");

        public static FileFormat FI_POWERPOINTTEMPLATE2007_MACRO = new FileFormat(3123, "PowerPoint 2007 Template Macro Graphic Format");

        public static FileFormat FI_POWERPOINTSLIDESHOW2007 = new FileFormat(3124, "PowerPoint 2007 Slide Show Graphic Format");

        public static FileFormat FI_POWERPOINTSLIDESHOW2007_MACRO = new FileFormat(3125, "PowerPoint 2007 Slide Show Macro Graphic Format");

        /// <summary>
        /// FI_RPIX is 3128. Its neighbours 3126, 3127, 3129 and 3130 are not used by these fields.
        /// </summary>
        public static FileFormat FI_RPIX = new FileFormat(3128, "Redvision Zebra RPixel Format");

        /// <summary>
        /// The version 3 impress and draw entries are at 3131 and 3132, and the variants named
        /// FI_ORACLE are at 3138 and 3139.
        /// </summary>
        public static FileFormat FI_OPENOFFICEIMPRESS3 = new FileFormat(3131, "OpenOffice 3 Impress Document");

        public static FileFormat FI_OPENOFFICEDRAW3 = new FileFormat(3132, "OpenOffice 3 Draw Document");

        /// <summary>
        /// FI_PRESENTATIONS_X4 is 3134, X5 is 3148, X6 is 3176 and X7 is 3206, ascending with the
        /// version in the name.
        /// </summary>
        public static FileFormat FI_PRESENTATIONS_X4 = new FileFormat(3134, "Presentations for Windows 4.0");

        public static FileFormat FI_ACCESSSNAPSHOT = new FileFormat(3135, "Access Snapshot Document");

        public static FileFormat FI_STAROFFICEIMPRESS9 = new FileFormat(3136, "StarOffice 9 Impress Document");

        public static FileFormat FI_STAROFFICEDRAW9 = new FileFormat(3137, "StarOffice 9 Draw Document");

        public static FileFormat FI_ORACLEOPENOFFICEIMPRESS3 = new FileFormat(3138, "OpenOffice 3 (ORACLE) Impress Document");

        public static FileFormat FI_ORACLEOPENOFFICEDRAW3 = new FileFormat(3139, "OpenOffice 3 (ORACLE) Draw Document");

        /// <summary>
        /// The 2010, 2013 and 2016 groups share one order: base, template, template macro, slide
        /// show, macro, slide-show macro. 2013 = 2010 + 22 (3140→3162 … 3145→3167), and 2016 = 2013
        /// + 38 (3162→3200 … 3167→3205).
        /// </summary>
        public static FileFormat FI_POWERPOINT2010 = new FileFormat(3140, "PowerPoint 2010 Graphic Format");

        public static FileFormat FI_POWERPOINTTEMPLATE2010 = new FileFormat(3141, "PowerPoint 2010 Template Graphic Format");

        public static FileFormat FI_POWERPOINTTEMPLATE2010_MACRO = new FileFormat(3142, "PowerPoint 2010 Template Macro Graphic Format");

        public static FileFormat FI_POWERPOINTSLIDESHOW2010 = new FileFormat(3143, "PowerPoint 2010 Slide Show Graphic Format");

        public static FileFormat FI_POWERPOINT2010_MACRO = new FileFormat(3144, "PowerPoint 2010 Graphic Format");

        public static FileFormat FI_POWERPOINTSLIDESHOW2010_MACRO = new FileFormat(3145, "PowerPoint 2010 Macro Slide Show Macro Graphic Format");

        /// <summary>
        /// Encrypted 2010 variant at 3146, directly after its group. The 2007 encrypted entry is
        /// 574 and sits next to FI_POWERPOINT2007 (572).
        /// </summary>
        public static FileFormat FI_ENCRYPTED_PPT2010 = new FileFormat(3146, "PowerPoint 2010 Native Encrypted Graphic Format");

        public static FileFormat FI_AUTOCADDWG2010 = new FileFormat(3147, "AutoCAD DWG 2010 Format");

        public static FileFormat FI_PRESENTATIONS_X5 = new FileFormat(3148, "Presentations for Windows 5.0");

        /// <summary>
        /// FI_IWORK_KEYNOTE and its preview take 3153 and 3154. FI_IWORK13_KEYNOTE is 3213 and its
        /// encrypted form 3215.
        /// </summary>
        public static FileFormat FI_IWORK_KEYNOTE = new FileFormat(3153, "iWork Keynote Document");

        public static FileFormat FI_IWORK_KEYNOTE_PREVIEW = new FileFormat(3154, "iWork Keynote Preview Document");

        /// <summary>
        /// FI_SVG at 3155 sits between the keynote entries and FI_AUTODESK_DWF_ARCHIVED at 3161.
        /// Its neighbours in id have unrelated descriptions.
        /// </summary>
        public static FileFormat FI_SVG = new FileFormat(3155, "Scalable Vector Graphics Format");

        /// <summary>
        /// FI_AUTODESK_DWF is 1403 and its archived form 3161, so the two are 1758 ids apart.
        /// </summary>
        public static FileFormat FI_AUTODESK_DWF_ARCHIVED = new FileFormat(3161, "Autodesk Archived DWF Document");

        public static FileFormat FI_POWERPOINT2013 = new FileFormat(3162, "PowerPoint 2013 Graphic Format");

        public static FileFormat FI_POWERPOINTTEMPLATE2013 = new FileFormat(3163, "PowerPoint 2013 Template Graphic Format");

        public static FileFormat FI_POWERPOINTTEMPLATE2013_MACRO = new FileFormat(3164, "PowerPoint 2013 Template Macro Graphic Format");

        public static FileFormat FI_POWERPOINTSLIDESHOW2013 = new FileFormat(3165, "PowerPoint 2013 Slide Show Graphic Format");

        public static FileFormat FI_POWERPOINT2013_MACRO = new FileFormat(3166, "PowerPoint 2013 Macro Graphic Format");

        public static FileFormat FI_POWERPOINTSLIDESHOW2013_MACRO = new FileFormat(3167, "PowerPoint 2013 Macro Slide Show Macro Graphic Format");

        /// <summary>
        /// FI_OFFICETHEME at 3168 falls between the 2013 slide-show macro (3167) and
        /// FI_ADOBEPHOTOSHOP_PSB (3169).
        /// </summary>
        public static FileFormat FI_OFFICETHEME = new FileFormat(3168, "Office 2007+ Theme Document");

        public static FileFormat FI_ADOBEPHOTOSHOP_PSB = new FileFormat(3169, "Adobe Photoshop PSB Big Format");

        public static FileFormat FI_DICOM = new FileFormat(3170, "Medical Imaging Format");

        public static FileFormat FI_PRESENTATIONS_X6 = new FileFormat(3176, "Presentations for Windows 6.0");

        public static FileFormat FI_AUTOCADDWG2013 = new FileFormat(3178, "AutoCad DWG 2013 Format");

        public static FileFormat FI_HARVARDGRAPHICS98 = new FileFormat(3179, "DiagramGraph for Windows 98 Format");

        /// <summary>
        /// The 2013 drawing entries take 3180 to 3185 in the order plain, template, stencil, then
        /// the macro forms of the same three. Each macro form is 3 above its plain twin, e.g.
        /// 3180→3183.
        /// </summary>
        public static FileFormat FI_VISIO2013 = new FileFormat(3180, "Visio 2013 Drawing File Format");

        public static FileFormat FI_VISIOTEMPLATE2013 = new FileFormat(3181, "Visio 2013 Template Drawing File Format");

        public static FileFormat FI_VISIOSTENCIL2013 = new FileFormat(3182, "Visio 2013 Stencil Drawing File Format");

        public static FileFormat FI_VISIO2013_MACRO = new FileFormat(3183, "Visio 2013 Macro Drawing File Format");

        public static FileFormat FI_VISIOTEMPLATE2013_MACRO = new FileFormat(3184, "Visio 2013 Template Macro Drawing File Format");

        public static FileFormat FI_VISIOSTENCIL2013_MACRO = new FileFormat(3185, "Visio 2013 Stencil Macro Drawing File Format");

        public static FileFormat FI_LIBREOFFICEIMPRESS3 = new FileFormat(3186, "LibreOffice 3 Impress Document");

        public static FileFormat FI_LIBREOFFICEDRAW3 = new FileFormat(3187, "LibreOffice 3 Draw Document");

        public static FileFormat FI_LIBREOFFICEIMPRESS4 = new FileFormat(3188, "LibreOffice 4 Impress Document");

        public static FileFormat FI_LIBREOFFICEDRAW4 = new FileFormat(3189, "LibreOffice 4 Draw Document");

        public static FileFormat FI_APACHEOFFICEIMPRESS3 = new FileFormat(3190, "OpenOffice 3 (Apache) Impress Document");

        public static FileFormat FI_APACHEOFFICEDRAW3 = new FileFormat(3191, "OpenOffice 3 (Apache) Draw Document");

        public static FileFormat FI_APACHEOFFICEIMPRESS4 = new FileFormat(3192, "OpenOffice 4 (Apache) Impress Document");

        public static FileFormat FI_APACHEOFFICEDRAW4 = new FileFormat(3193, "OpenOffice 4 (Apache) Draw Document");

        /// <summary>
        /// FI_TIFFANDJPG closes the 3178 to 3194 run. The next field jumps to 3200.
        /// </summary>
        public static FileFormat FI_TIFFANDJPG = new FileFormat(3194, "TIFFandJPEGCompression Format");

        public static FileFormat FI_POWERPOINT2016 = new FileFormat(3200, "PowerPoint 2016 Graphic Format");

        public static FileFormat FI_POWERPOINTTEMPLATE2016 = new FileFormat(3201, "PowerPoint 2016 Template Graphic Format");

        public static FileFormat FI_POWERPOINTTEMPLATE2016_MACRO = new FileFormat(3202, "PowerPoint 2016 Template Macro Graphic Format");

        public static FileFormat FI_POWERPOINTSLIDESHOW2016 = new FileFormat(3203, "PowerPoint 2016 Slide Show Graphic Format");

        public static FileFormat FI_POWERPOINT2016_MACRO = new FileFormat(3204, "PowerPoint 2016 Macro Graphic Format");

        public static FileFormat FI_POWERPOINTSLIDESHOW2016_MACRO = new FileFormat(3205, "PowerPoint 2016 Macro Slide Show Format");

        /// <summary>
        /// FI_PRESENTATIONS_X7 is 3206. The strict-XML entries after it start at 3209, so 3207 and
        /// 3208 are unused by these fields.
        /// </summary>
        public static FileFormat FI_PRESENTATIONS_X7 = new FileFormat(3206, "Corel Presentations X7 Format");

        public static FileFormat FI_STRICTXML_POWERPOINT2013 = new FileFormat(3209, "Microsoft PowerPoint 2013 (Strict XML) Document");

        public static FileFormat FI_STRICTXML_POWERPOINT2016 = new FileFormat(3210, "Microsoft PowerPoint 2016 (Strict XML) Document");

        /// <summary>
        /// 3211 to 3214 interleave unrelated entries. FI_CORELDRAWX is 3211, FI_WEBP 3212,
        /// FI_IWORK13_KEYNOTE 3213 and FI_CORELDRAWX_TEMPLATE 3214.
        /// </summary>
        public static FileFormat FI_CORELDRAWX = new FileFormat(3211, "CorelDRAWPlusPlus X7");

        public static FileFormat FI_WEBP = new FileFormat(3212, "WEBP Format");

        public static FileFormat FI_IWORK13_KEYNOTE = new FileFormat(3213, "iWork 2013 Keynote Document");

        public static FileFormat FI_CORELDRAWX_TEMPLATE = new FileFormat(3214, "CorelDRAW!X7 Template");

        /// <summary>
        /// The Windows shell entries take 3445, 3446, 3447 and 3449, so 3448 is unused by these
        /// fields.
        /// </summary>
        public static FileFormat FI_WIN_EXPLORERCMD = new FileFormat(3445, "Windows Explorer Info Tip");

        public static FileFormat FI_WIN_SHORTCUT = new FileFormat(3446, "Windows Shortcut");

        public static FileFormat FI_WINDOWSHELP = new FileFormat(3447, "Windows Help (content)");

        public static FileFormat FI_WIN_COMPILEDHELP = new FileFormat(3449, "Windows Help (compiled)");

        /// <summary>
        /// The TrueType entries take 3474 to 3476 consecutively.
        /// </summary>
        public static FileFormat FI_TRUETYPEFONT = new FileFormat(3474, "TrueType Font");

        public static FileFormat FI_TRUETYPECOLLECTION = new FileFormat(3475, "TrueType Collection");

        public static FileFormat FI_TRUETYPEFONT_MAC = new FileFormat(3476, "TrueType Font (Macintosh)");

        /// <summary>
        /// FI_EXCEL2016 at 4096 opens 4096 to 4101, one id per variant in the same order as the
        /// 2013 group at 2291 to 2296.
        /// </summary>
        public static FileFormat FI_EXCEL2016 = new FileFormat(4096, "Excel 2016 Spreadsheet Format");

        public static FileFormat FI_EXCEL2016_MACRO = new FileFormat(4097, "Excel 2016 Macro Spreadsheet Format");

        public static FileFormat FI_EXCELTEMPLATE2016 = new FileFormat(4098, "Excel 2016 Template Spreadsheet Format");

        public static FileFormat FI_EXCELTEMPLATE2016_MACRO = new FileFormat(4099, "Excel 2016 Template Macro Spreadsheet Format");

        public static FileFormat FI_EXCEL2016_ADDINMACRO = new FileFormat(4100, "Excel 2016 Addin Macro Format");

        public static FileFormat FI_EXCEL2016_BINARY = new FileFormat(4101, "Excel 2016 Binary Spreadsheet Format");

        /// <summary>
        /// FI_QUATTROPROX7NB is 4124, and the strict-XML and numbers entries follow at 4125 to
        /// 4127. The encrypted numbers entry at 4128 is declared near the end of the class.
        /// </summary>
        public static FileFormat FI_QUATTROPROX7NB = new FileFormat(4124, "Quattro Pro X7 Notebook Format");

        public static FileFormat FI_STRICTXML_EXCEL2013 = new FileFormat(4125, "Microsoft Excel 2013 (Strict XML) Document");

        public static FileFormat FI_STRICTXML_EXCEL2016 = new FileFormat(4126, "Microsoft Excel 2016 (Strict XML) Document");

        public static FileFormat FI_IWORK13_NUMBERS = new FileFormat(4127, "iWork 2013 Numbers Document");

        /// <summary>
        /// From 10000 the ids rise by one through FI_BINHEXENCODEDPART at 10057, fifty-eight
        /// consecutive fields. Most descriptions here name a character set or text encoding.
        /// </summary>
        public static FileFormat FI_ASCII = new FileFormat(10000, "ASCII Text Document");

        public static FileFormat FI_HEX = new FileFormat(10001, "Hex Text Document");

        public static FileFormat FI_ANSI = new FileFormat(10002, "ANSI Text Document");

        public static FileFormat FI_UNICODE = new FileFormat(10003, "Unicode Text Document");

        public static FileFormat FI_ASCII8 = new FileFormat(10004, "ASCII 8 line binary output");

        public static FileFormat FI_ANSI8 = new FileFormat(10005, "ANSI 8 line binary output");

        /// <summary>
        /// In C# the "\\" in the literal becomes a single backslash, so the stored description
        /// holds one backslash before "codepage".
        /// </summary>
        public static FileFormat FI_DONTVIEW = new FileFormat(10006, "Don't view. Output text based on\\codepage parameter");

        public static FileFormat FI_MAC = new FileFormat(10007, "Mac Extended Character set (7 bit)");

        public static FileFormat FI_MAC8 = new FileFormat(10008, "Mac Extended Character set (8 bit)");

        /// <summary>
        /// FI_SHIFTJIS is 10009, while HTML Shift-JIS entries exist at 110 and 10132. Treating
        /// Shift-JIS text as one case means listing all three.
        /// </summary>
        public static FileFormat FI_SHIFTJIS = new FileFormat(10009, "Japanese Shift JIS");

        public static FileFormat FI_CHINESEGB = new FileFormat(10010, "Chinese GB (Not Big 5)");

        public static FileFormat FI_HANGEUL = new FileFormat(10011, "Korean Hangeul");

        public static FileFormat FI_CHINESEBIG5 = new FileFormat(10012, "Chinese Big 5 (Not GB)");

        /// <summary>
        /// Plain FI_LATIN2 is 10013, whereas FI_HTML_LATIN2 is 109 and FI_WML_LATIN2 163. The
        /// encoding appears in three families with unrelated ids.
        /// </summary>
        public static FileFormat FI_LATIN2 = new FileFormat(10013, "Latin 2 (Multilingual eastern European) (Cyrillic)");

        public static FileFormat FI_JAPANESE_EUC = new FileFormat(10014, "Japanese EUC");

        public static FileFormat FI_HEBREW_OLDCODE = new FileFormat(10015, "Hebrew (old code)");

        public static FileFormat FI_HEBREW_PC8 = new FileFormat(10016, "Hebrew (PC8)");

        public static FileFormat FI_HEBREW_E0 = new FileFormat(10017, "Hebrew (E0)");

        /// <summary>
        /// The plain Windows code-page entries for Hebrew and Arabic are 10018 and 10021, inside
        /// the first text block. Their HTML twins sit at 10130 and 10110 in the second block.
        /// </summary>
        public static FileFormat FI_HEBREW_WINDOWS = new FileFormat(10018, "Hebrew (Windows)");

        public static FileFormat FI_ARABIC_710 = new FileFormat(10019, "Arabic (710)");

        public static FileFormat FI_ARABIC_720 = new FileFormat(10020, "Arabic (720)");

        public static FileFormat FI_ARABIC_WINDOWS = new FileFormat(10021, "Arabic (Windows)");

        public static FileFormat FI_7BITTEXT = new FileFormat(10022, "7-bit ASCII");

        public static FileFormat FI_JAPANESE_JIS = new FileFormat(10023, "Japanese JIS (and variants)");

        public static FileFormat FI_CENTRALEU_1250 = new FileFormat(10024, "Central European (MS-DOS code page 1250)");

        /// <summary>
        /// FI_UTF8 is 10025, and FI_UNICODE is 10003. They are two separate text entries.
        /// </summary>
        public static FileFormat FI_UTF8 = new FileFormat(10025, "Unicode Transformation Format 8");

        /// <summary>
        /// The plain EBCDIC code-page entries take 10026 to 10037. Each HTML twin is exactly 12
        /// higher, e.g. FI_EBCDIC_37 10026 → FI_HTML_EBCDIC_37 10038 and FI_EBCDIC_1026 10037 →
        /// FI_HTML_EBCDIC_1026 10049.
        /// </summary>
        public static FileFormat FI_EBCDIC_37 = new FileFormat(10026, "EBCDIC_EDITOR.ALL.GROUPS.RIS-US");

        public static FileFormat FI_EBCDIC_273 = new FileFormat(10027, "EBCDIC_TRILLIGENT.APP.AT_GERMAN");

        public static FileFormat FI_EBCDIC_277 = new FileFormat(10028, "EBCDIC_DRS.APP.UNIX_DANISH");

        public static FileFormat FI_EBCDIC_278 = new FileFormat(10029, "EBCDIC_DRS.APP.UNIX_SWEDISH");

        public static FileFormat FI_EBCDIC_280 = new FileFormat(10030, "EBCDIC_IRIS.ALL.GROUPS.ITALIAN");

        public static FileFormat FI_EBCDIC_284 = new FileFormat(10031, "EBCDIC_(UNKNOWN).--READFILE-SPANISH");

        public static FileFormat FI_EBCDIC_285 = new FileFormat(10032, "EBCDIC_(UNKNOWN).--READFILE-UK");

        public static FileFormat FI_EBCDIC_297 = new FileFormat(10033, "EBCDIC_TRILLIGENT.APP.AT_FRENCH");

        public static FileFormat FI_EBCDIC_500 = new FileFormat(10034, "EBCDIC_.UNKNOWN-INTERNATIONAL");

        public static FileFormat FI_EBCDIC_870 = new FileFormat(10035, "EBCDIC_MAIL.ALL.INFO.POLAND");

        public static FileFormat FI_EBCDIC_871 = new FileFormat(10036, "EBCDIC_(unknown).--readfile.-Icelandic");

        public static FileFormat FI_EBCDIC_1026 = new FileFormat(10037, "EBCDIC_(unknown).--readfile.-Turkey");

        /// <summary>
        /// First of the twelve HTML EBCDIC entries, 10038 to 10049, in the same code-page order as
        /// the plain block above.
        /// </summary>
        public static FileFormat FI_HTML_EBCDIC_37 = new FileFormat(10038, "HTML EBCDIC_EDITOR.ALL.GROUPS.RIS-US");

        public static FileFormat FI_HTML_EBCDIC_273 = new FileFormat(10039, "HTML EBCDIC_TRILLIGENT.APP.AT_GERMAN");

        public static FileFormat FI_HTML_EBCDIC_277 = new FileFormat(10040, "HTML EBCDIC_DRS.APP.UNIX_DANISH");

        public static FileFormat FI_HTML_EBCDIC_278 = new FileFormat(10041, "HTML EBCDIC_DRS.APP.UNIX_SWEDISH");

        public static FileFormat FI_HTML_EBCDIC_280 = new FileFormat(10042, "HTML EBCDIC_IRIS.ALL.GROUPS.ITALIAN");

        public static FileFormat FI_HTML_EBCDIC_284 = new FileFormat(10043, "HTML EBCDIC_(UNKNOWN).--READFILE-SPANISH");

        public static FileFormat FI_HTML_EBCDIC_285 = new FileFormat(10044, "HTML EBCDIC_(UNKNOWN).--READFILE-UK");

        public static FileFormat FI_HTML_EBCDIC_297 = new FileFormat(10045, "HTML EBCDIC_TRILLIGENT.APP.AT_FRENCH");

        public static FileFormat FI_HTML_EBCDIC_500 = new FileFormat(10046, "HTML EBCDIC_.UNKNOWN-INTERNATIONAL");

        public static FileFormat FI_HTML_EBCDIC_870 = new FileFormat(10047, "HTML EBCDIC_MAIL.ALL.INFO.POLAND");

        public static FileFormat FI_HTML_EBCDIC_871 = new FileFormat(10048, "HTML EBCDIC_(unknown).--readfile.-Icelandic");

        public static FileFormat FI_HTML_EBCDIC_1026 = new FileFormat(10049, "HTML EBCDIC_(unknown).--readfile.-Turkey");

        /// <summary>
        /// The encoded text and part entries come in pairs, with the text entry on the even id and
        /// the part on the next odd id: 10050/10051, 10052/10053, 10054/10055 and 10056/10057.
        /// </summary>
        public static FileFormat FI_UUENCODEDTEXT = new FileFormat(10050, "UUENCODED Text");

        public static FileFormat FI_UUENCODEDPART = new FileFormat(10051, "UUENCODED Part");

        public static FileFormat FI_XXENCODEDTEXT = new FileFormat(10052, "XXENCODED Text");

        public static FileFormat FI_XXENCODEDPART = new FileFormat(10053, "XXENCODED Part");

        public static FileFormat FI_YENCODEDTEXT = new FileFormat(10054, "YENC TEXT");

        public static FileFormat FI_YENCODEDPART = new FileFormat(10055, "YENC PART");

        public static FileFormat FI_BINHEXENCODEDTEXT = new FileFormat(10056, "BINHEX ENCODED TEXT");

        public static FileFormat FI_BINHEXENCODEDPART = new FileFormat(10057, "BINHEX ENCODED PART");

        /// <summary>
        /// The ids jump from 10057 to 10071, then rise by one through FI_WESTERNEUROPEAN_WINDOWS at
        /// 10105.
        /// </summary>
        public static FileFormat FI_ARABIC_ASMO708 = new FileFormat(10071, "Arabic (ASMO 708)");

        public static FileFormat FI_ARABIC_DOS = new FileFormat(10072, "Arabic (DOS)");

        public static FileFormat FI_ARABIC_ISO = new FileFormat(10073, "Arabic (ISO)");

        public static FileFormat FI_ARABIC_MAC = new FileFormat(10074, "Arabic (MAC)");

        public static FileFormat FI_BALTIC_ISO = new FileFormat(10075, "Baltic (ISO)");

        public static FileFormat FI_BALTIC_WINDOWS = new FileFormat(10076, "Baltic (Windows)");

        public static FileFormat FI_CENTRALEUROPEAN_DOS = new FileFormat(10077, "Central European (DOS)");

        public static FileFormat FI_CENTRALEUROPEAN_ISO = new FileFormat(10078, "Central European (ISO)");

        public static FileFormat FI_CENTRALEUROPEAN_MAC = new FileFormat(10079, "Central European (MAC)");

        public static FileFormat FI_CENTRALEUROPEAN_WINDOWS = new FileFormat(10080, "Central European (Windows)");

        public static FileFormat FI_CHINESESIMPLIFIED_WINDOWS = new FileFormat(10081, "Chinese Simplified (Windows)");

        public static FileFormat FI_CHINESETRADITIONAL_WINDOWS = new FileFormat(10082, "Chinese Traditional (Windows)");

        /// <summary>
        /// The Cyrillic entries here take 10083 to 10087. The older FI_CYRILLIC1251 and
        /// FI_CYRILLICKOI8 at 118 and 119 are separate entries for similar encodings.
        /// </summary>
        public static FileFormat FI_CYRILLIC_DOS = new FileFormat(10083, "Cyrillic (DOS)");

        public static FileFormat FI_CYRILLIC_ISO = new FileFormat(10084, "Cyrillic (ISO)");

        public static FileFormat FI_CYRILLIC_KOI8R = new FileFormat(10085, "Cyrillic (KOI8-R)");

        public static FileFormat FI_CYRILLIC_MAC = new FileFormat(10086, "Cyrillic (MAC)");

        public static FileFormat FI_CYRILLIC_WINDOWS = new FileFormat(10087, "Cyrillic (Windows)");

        public static FileFormat FI_GREEK_ISO = new FileFormat(10088, "Greek (ISO)");

        public static FileFormat FI_GREEK_MAC = new FileFormat(10089, "Greek (MAC)");

        public static FileFormat FI_GREEK_WINDOWS = new FileFormat(10090, "Greek (Windows)");

        public static FileFormat FI_HEBREW_DOS = new FileFormat(10091, "Hebrew (DOS)");

        public static FileFormat FI_HEBREW_ISO_VISUAL = new FileFormat(10092, "Hebrew (ISO Visual)");

        public static FileFormat FI_JAPANESE_MAC = new FileFormat(10093, "Japanese (MAC)");

        public static FileFormat FI_KOREAN_JOHAB = new FileFormat(10094, "Korean (Johab)");

        public static FileFormat FI_KOREAN_WINDOWS = new FileFormat(10095, "Korean (Windows)");

        public static FileFormat FI_RUSSIAN_DOS = new FileFormat(10096, "Russian (DOS)");

        public static FileFormat FI_THAI_WINDOWS = new FileFormat(10097, "Thai (Windows)");

        public static FileFormat FI_TURKISH_DOS = new FileFormat(10098, "Turkish (DOS)");

        public static FileFormat FI_TURKISH_ISO = new FileFormat(10099, "Turkish (ISO)");

        public static FileFormat FI_TURKISH_MAC = new FileFormat(10100, "Turkish (MAC)");

        public static FileFormat FI_TURKISH_WINDOWS = new FileFormat(10101, "Turkish (Windows)");

        public static FileFormat FI_VIETNAMESE_WINDOWS = new FileFormat(10102, "Vietnamese (Windows)");

        public static FileFormat FI_WESTERNEUROPEAN_ISO = new FileFormat(10103, "Western European (ISO)");

        public static FileFormat FI_WESTERNEUROPEAN_MAC = new FileFormat(10104, "Western European (MAC)");

        public static FileFormat FI_WESTERNEUROPEAN_WINDOWS = new FileFormat(10105, "Western European (Windows)");

        /// <summary>
        /// The HTML block from 10106 to 10144 is not a fixed offset from the plain block. Arabic
        /// ASMO 708 goes 10071→10106 (+35), Baltic ISO 10075→10111 (+36), Cyrillic DOS 10083→10120
        /// (+37), Japanese MAC 10093→10131 (+38) and Western European Windows 10105→10144 (+39).
        /// This is because the HTML block has extra entries, e.g. Arabic Windows at 10110.
        /// </summary>
        public static FileFormat FI_HTML_ARABIC_ASMO708 = new FileFormat(10106, "HTML Arabic (ASMO 708)");

        public static FileFormat FI_HTML_ARABIC_DOS = new FileFormat(10107, "HTML Arabic (DOS)");

        public static FileFormat FI_HTML_ARABIC_ISO = new FileFormat(10108, "HTML Arabic (ISO)");

        public static FileFormat FI_HTML_ARABIC_MAC = new FileFormat(10109, "HTML Arabic (MAC)");

        public static FileFormat FI_HTML_ARABIC_WINDOWS = new FileFormat(10110, "HTML Arabic (Windows)");

        public static FileFormat FI_HTML_BALTIC_ISO = new FileFormat(10111, "HTML Baltic (ISO)");

        public static FileFormat FI_HTML_BALTIC_WINDOWS = new FileFormat(10112, "HTML Baltic (Windows)");

        public static FileFormat FI_HTML_CENTRALEUROPEAN_DOS = new FileFormat(10113, "HTML Central European (DOS)");

        public static FileFormat FI_HTML_CENTRALEUROPEAN_ISO = new FileFormat(10114, "HTML Central European (ISO)");

        public static FileFormat FI_HTML_CENTRALEUROPEAN_MAC = new FileFormat(10115, "HTML Central European (MAC)");

        public static FileFormat FI_HTML_CENTRALEUROPEAN_WINDOWS = new FileFormat(10116, "HTML Central European (Windows)");

        public static FileFormat FI_HTML_CHINESESIMPLIFIED_EUC = new FileFormat(10117, "HTML Chinese Simplified (EUC)");

        public static FileFormat FI_HTML_CHINESESIMPLIFIED_WINDOWS = new FileFormat(10118, "HTML Chinese Simplified (Windows)");

        public static FileFormat FI_HTML_CHINESETRADITIONAL_WINDOWS = new FileFormat(10119, "HTML Chinese Traditional (Windows)");

        public static FileFormat FI_HTML_CYRILLIC_DOS = new FileFormat(10120, "HTML Cyrillic (DOS)");

        public static FileFormat FI_HTML_CYRILLIC_ISO = new FileFormat(10121, "HTML Cyrillic (ISO)");

        public static FileFormat FI_HTML_CYRILLIC_KOI8R = new FileFormat(10122, "HTML Cyrillic (KOI8-R)");

        public static FileFormat FI_HTML_CYRILLIC_MAC = new FileFormat(10123, "HTML Cyrillic (MAC)");

        public static FileFormat FI_HTML_CYRILLIC_WINDOWS = new FileFormat(10124, "HTML Cyrillic (Windows)");

        public static FileFormat FI_HTML_GREEK_ISO = new FileFormat(10125, "HTML Greek (ISO)");

        public static FileFormat FI_HTML_GREEK_MAC = new FileFormat(10126, "HTML Greek (MAC)");

        public static FileFormat FI_HTML_GREEK_WINDOWS = new FileFormat(10127, "HTML Greek (Windows)");

        public static FileFormat FI_HTML_HEBREW_DOS = new FileFormat(10128, "HTML Hebrew (DOS)");

        public static FileFormat FI_HTML_HEBREW_ISO_VISUAL = new FileFormat(10129, "HTML Hebrew (ISO Visual)");

        public static FileFormat FI_HTML_HEBREW_WINDOWS = new FileFormat(10130, "HTML Hebrew (Windows)");

        public static FileFormat FI_HTML_JAPANESE_MAC = new FileFormat(10131, "HTML Japanese (MAC)");

        /// <summary>
        /// Another HTML Shift-JIS entry alongside FI_HTML_JAPANESESJIS (110). Both must be tested
        /// when either is acceptable.
        /// </summary>
        public static FileFormat FI_HTML_JAPANESE_SHIFTJIS = new FileFormat(10132, "HTML Japanese (ShiftJIS)");

        public static FileFormat FI_HTML_KOREAN_JOHAB = new FileFormat(10133, "HTML Korean (Johab)");

        public static FileFormat FI_HTML_KOREAN_WINDOWS = new FileFormat(10134, "HTML Korean (Windows)");

        public static FileFormat FI_HTML_RUSSIAN_DOS = new FileFormat(10135, "HTML Russian (DOS)");

        public static FileFormat FI_HTML_THAI_WINDOWS = new FileFormat(10136, "HTML Thai (Windows)");

        public static FileFormat FI_HTML_TURKISH_DOS = new FileFormat(10137, "HTML Turkish (DOS)");

        public static FileFormat FI_HTML_TURKISH_ISO = new FileFormat(10138, "HTML Turkish (ISO)");

        public static FileFormat FI_HTML_TURKISH_MAC = new FileFormat(10139, "HTML Turkish (MAC)");

        public static FileFormat FI_HTML_TURKISH_WINDOWS = new FileFormat(10140, "HTML Turkish (Windows)");

        public static FileFormat FI_HTML_VIETNAMESE_WINDOWS = new FileFormat(10141, "HTML Vietnamese (Windows)");

        public static FileFormat FI_HTML_WESTERNEUROPEAN_ISO = new FileFormat(10142, "HTML Western European (ISO)");

        public static FileFormat FI_HTML_WESTERNEUROPEAN_MAC = new FileFormat(10143, "HTML Western European (MAC)");

        /// <summary>
        /// Last of the 10106 to 10144 block. No field here takes an id between 10144 and 30000.
        /// </summary>
        public static FileFormat FI_HTML_WESTERNEUROPEAN_WINDOWS = new FileFormat(10144, "HTML Western European (Windows)");

        public static FileFormat FI_PLUGIN = new FileFormat(1998, "Plugin");

        /// <summary>
        /// The entries described as embedded as binary are declared out of id order: 30409, 30408,
        /// 30070, 30054, 30407, 30402, 30406, 30049 and so on. The smallest is 30049 and the
        /// largest 30529.
        /// </summary>
        public static FileFormat FI_BINARYMETAFILE = new FileFormat(30409, "WMF (Windows Metafile) embedded as binary");

        public static FileFormat FI_WPFWPG = new FileFormat(30408, "WP / WPG embedded as binary");

        public static FileFormat FI_AMISNAPSHOT = new FileFormat(30070, "Ami Snapshot (?) embedded as binary");

        public static FileFormat FI_WORDSNAPSHOT = new FileFormat(30054, "WORD Snapshot (Metafile) embedded as binary");

        public static FileFormat FI_BINARYMACPICT = new FileFormat(30407, "MAC PICT (???) embedded as binary");

        public static FileFormat FI_BINARYMETABMP = new FileFormat(30402, "Windows Metafile/Bitmap (???) embedded as binary");

        public static FileFormat FI_BINARYMETAPICT = new FileFormat(30406, "PICT (Macintosh native format?) embedded as binary");

        /// <summary>
        /// FI_WPFWORKSEMBED at 30049 is the lowest id of the embedded-binary entries, although it
        /// is declared eighth among them.
        /// </summary>
        public static FileFormat FI_WPFWORKSEMBED = new FileFormat(30049, "Works WPF Text embedded as binary");

        public static FileFormat FI_WPG2EMBED = new FileFormat(30427, "WPG 2.0 Graphics embedded as binary");

        public static FileFormat FI_WINDOWSDIB = new FileFormat(30404, "Windows DIB (bitmap) embedded as binary");

        public static FileFormat FI_WPG1EMBED = new FileFormat(30408, "WPG 1.0 Graphics embedded as binary");

        /// <summary>
        /// FI_GDSFEMBED at 30529 is the highest id among the embedded entries, and its description
        /// does not say embedded as binary.
        /// </summary>
        public static FileFormat FI_GDSFEMBED = new FileFormat(30529, "GDSF (browser-ready uncompressed data for streaming)");

        public static FileFormat FI_WINBMPCOREINFO = new FileFormat(30415, "Windows Bitmap File - PM format with v2.x core header (formerly BMPF_OS2BMP_V1_EMBED)");

        public static FileFormat FI_IAFBWEMBED = new FileFormat(30416, "IA-5 facsimile (B/W) embedded as binary");

        public static FileFormat FI_IAFCOLOREMBED = new FileFormat(30505, "IA-ICC facsimile (color) embedded as binary");

        public static FileFormat FI_PICTEMBED = new FileFormat(30412, "PICT (to be used for OEM format only) embedded as binary");

		/// <summary>
		/// OCR Format Types
		/// </summary>
		public static FileFormat FI_OCRTEXT = new FileFormat(30040, "OCR ASCII Text Document");
		/// <summary>
		/// The OCR entries take three consecutive ids, 30040 to 30042, so they sit just below
		/// FI_WPFWORKSEMBED (30049) even though they are declared after it.
		/// </summary>
		public static FileFormat FI_OCRRTF = new FileFormat(30041, "OCR RTF Document");
		public static FileFormat FI_OCRHTML = new FileFormat(30042, "OCR HTML Document");

		/// <summary>
		/// From 30603 the ids rise by one through FI_ENCRYPTED_E01 at 30619: 30603 + 16 = 30619,
		/// seventeen fields.
		/// </summary>
		public static FileFormat FI_EDRM1 = new FileFormat(30603, "EDRM 1.0 DAT file Document");

        public static FileFormat FI_AD1 = new FileFormat(30604, "AD Logical Imager file");

        public static FileFormat FI_AD1PART = new FileFormat(30605, "AD Logical Imager file part");

        public static FileFormat FI_AD1ENCRYPT = new FileFormat(30606, "AD Logical Imager Format File");

        /// <summary>
        /// E01 and EX01 entries come as file and data pairs on consecutive ids: 30607/30608 and
        /// 30609/30610.
        /// </summary>
        public static FileFormat FI_E01 = new FileFormat(30607, "E01 file");

        public static FileFormat FI_E01_DATA = new FileFormat(30608, "E01 Compressed Chunk Format");

        public static FileFormat FI_EX01 = new FileFormat(30609, "AD E01-compatible v2 file format file");

        public static FileFormat FI_EX01_DATA = new FileFormat(30610, "EXAD E01-compatible v2 Compressed Chunk Format");

        public static FileFormat FI_ENCASELEFV1 = new FileFormat(30611, "EnCase EFV1 file format binary file");

        public static FileFormat FI_ENCASELEDFV1 = new FileFormat(30612, "EnCase LEDFV1 file format binary file");

        public static FileFormat FI_ENCASELEFV2 = new FileFormat(30613, "EnCase EFV2 file format binary file");

        public static FileFormat FI_ENCASELEDFV2 = new FileFormat(30614, "EnCase LEDFV2 file format binary file");

        /// <summary>
        /// Encrypted forms sit at varying distances from their plain entries. EX01 30609 → 30615
        /// (+6), EX01_DATA 30610 → 30616 (+6), ENCASELEFV2 30613 → 30617 (+4), ENCASELEDFV2 30614 →
        /// 30618 (+4) and E01 30607 → 30619 (+12). Mapping one to the other needs a table.
        /// </summary>
        public static FileFormat FI_ENCRYPTED_EX01 = new FileFormat(30615, "EXAD E01-compatible v2 encrypted file format file");

        public static FileFormat FI_ENCRYPTED_EX01_DATA = new FileFormat(30616, "EXAD E01-compatible v2 encrypted compressed chunk format");

        public static FileFormat FI_ENCRYPTED_ENCASELEFV2 = new FileFormat(30617, "EnCaseEFV2 encrypted file format binary file");

        public static FileFormat FI_ENCRYPTED_ENCASELEDFV2 = new FileFormat(30618, "EnCaseLEDFV2 encrypted file format binary file");

        public static FileFormat FI_ENCRYPTED_E01 = new FileFormat(30619, "E01 encrypted file format binary file");

        /// <summary>
        /// The five entries from 30700 to 30704 are consecutive, with three-letter names first and
        /// the two transcript entries last.
        /// </summary>
        public static FileFormat FI_PTF = new FileFormat(30700, "PTF");

        public static FileFormat FI_TRN = new FileFormat(30701, "TRN");

        public static FileFormat FI_LEF = new FileFormat(30702, "LEF");

        public static FileFormat FI_TRANSCRIPTTXT = new FileFormat(30703, "TranscriptTXT");

        public static FileFormat FI_TRANSCRIPTRTF = new FileFormat(30704, "TranscriptRTF");

        public static FileFormat FI_XMEF = new FileFormat(30800, "eDiscovery Message Exchange Format");

        /// <summary>
        /// FI_SEARCHML_2018 at 30801 is the highest search markup id. Comparing ids still orders
        /// the search versions, with 4.0 last.
        /// </summary>
        public static FileFormat FI_SEARCHML_2018 = new FileFormat(30801, "IDOL Search Markup Language v4.0");

        /// <summary>
        /// FI_CELLEBRITE_XLSX is 36852 and its encrypted form 36854, so 36853 is unused by these
        /// fields. Both are declared before entries with lower ids.
        /// </summary>
        public static FileFormat FI_CELLEBRITE_XLSX = new FileFormat(36852, "Cellebrite XLSX wrapper");

        public static FileFormat FI_ENCRYPTED_CELLEBRITE_XLSX = new FileFormat(36854, "Encrypted Cellebrite XLSX wrapper");

        /// <summary>
        /// The declarations drop back from 36854 to 30901 here, and 30902 follows.
        /// </summary>
        public static FileFormat FI_RSMF_EML = new FileFormat(30901, "RSMF 2.0 EML page format");

        public static FileFormat FI_RSMF_ZIP = new FileFormat(30902, "RSMF2.0 zip format");

        /// <summary>
        /// FI_HEIC at 31001 sits one above FI_OITINTERNALTEST (31000), which is declared further
        /// down.
        /// </summary>
        public static FileFormat FI_HEIC = new FileFormat(31001, "HEIC/HEIF fileformat");

        /// <summary>
        /// The Ogg entries use 40000, 40004, 40005, 40008, 40009, 40032 and 40033, ascending in
        /// declaration order but not consecutive. Only FI_TEXT_LAYOUT_JSON (40034) lies above them.
        /// </summary>
        public static FileFormat FI_OGG = new FileFormat(40000, "Ogg media file");

        public static FileFormat FI_OGG_OPUS = new FileFormat(40004, "Ogg with Opus codec audio file");

        public static FileFormat FI_OGG_VORBIS = new FileFormat(40005, "Ogg with Vorbis codec audio file");

        public static FileFormat FI_OGG_THEORA_OPUS = new FileFormat(40008, "Ogg with Theora codec video and Opus codec audio file");

        public static FileFormat FI_OGG_THEORA_VORBIS = new FileFormat(40009, "Ogg with Theora codec video and Vorbis codec audio file");

        public static FileFormat FI_OGG_VP8_OPUS = new FileFormat(40032, "Ogg with VP8 codec video and Opus codec audio file");

        public static FileFormat FI_OGG_VP8_VORBIS = new FileFormat(40033, "Ogg with VP8 codec video and Vorbis codec audio file");

        /// <summary>
        /// Encrypted iWork 2013 entries sit at varying distances from their plain forms: pages 2065
        /// → 2091 (+26), numbers 4127 → 4128 (+1), keynote 3213 → 3215 (+2).
        /// FI_ENCRYPTED_UNKNOWNIWORKS13DOC at 30506 has no plain twin.
        /// </summary>
        public static FileFormat FI_ENCRYPTED_IWORK13_PAGES = new FileFormat(2091, "iWork 2013 Encrypted Pages Document");

        public static FileFormat FI_ENCRYPTED_IWORK13_NUMBERS = new FileFormat(4128, "iWork 13 Encrypted Pages Document");

        public static FileFormat FI_ENCRYPTED_IWORK13_KEYNOTE = new FileFormat(3215, "iWork 2013 Encrypted Pages Document");

        public static FileFormat FI_ENCRYPTED_UNKNOWNIWORKS13DOC = new FileFormat(30506, "Encrypted iWorks 2013+ Document format");

        /// <summary>
        /// The CSV entries take 30900 to 30902, one per encoding named in the field, and
        /// FI_ZERO_BYTE_FILE follows at 30903.
        /// </summary>
        public static FileFormat FI_CSV_ANSI = new FileFormat(30900, "CSV with ANSI encoding");

        public static FileFormat FI_CSV_UTF8 = new FileFormat(30901, "CSV with UTF-8 encoding");

        public static FileFormat FI_CSV_UNICODE = new FileFormat(30902, "CSV with UTF-16 encoding");

        public static FileFormat FI_ZERO_BYTE_FILE = new FileFormat(30903, "Zero byte file format");

        /// <summary>
        /// FI_OITINTERNALTEST at 31000 and FI_HEIC at 31001 are adjacent ids declared in reverse
        /// order.
        /// </summary>
        public static FileFormat FI_OITINTERNALTEST = new FileFormat(31000, "Upstream response from 3rd party filter");

        /// <summary>
        /// At 40034 this is the highest id among these fields, one above FI_OGG_VP8_VORBIS (40033).
        /// </summary>
        public static FileFormat FI_TEXT_LAYOUT_JSON = new FileFormat(40034, "Text layout JSON format");

        /// <summary>
        /// UNMAPPEDSCCFI is the last static field, so its initializer runs last. Any static
        /// constructor body in FileFormat runs only after this and every field above have been
        /// assigned.
        /// </summary>
        public static FileFormat UNMAPPEDSCCFI = new FileFormat(0, "Unmapped Document");

        /// <summary>
        /// Readonly, so only a constructor or an initializer of FileFormat can assign it. The ids
        /// passed by the static fields above range from 0 to 40034 and all fit in an int.
        /// </summary>
        private readonly int _Id;

        /// <summary>
        /// Readonly text for display and matching. Every initializer here passes a non-empty
        /// literal. Some of these literals contain an ampersand, parentheses or a backslash, and
        /// code that writes them into markup or file names has to handle those characters.
        /// </summary>
        private readonly string _Description;

        /// <summary>
        /// Readonly and not supplied by any initializer in these lines, so it holds whatever a
        /// FileFormat constructor assigns, or null, the default for a string field, if nothing
        /// does.
        /// </summary>
        private readonly string _MimeType;

        /// <summary>
        /// Readonly and, like _MimeType, not passed by the two-argument initializers above. Its
        /// value depends solely on what the constructor assigns, and it is null if nothing does.
        /// </summary>
        private readonly string _RecommendedExtension;
	}
}
