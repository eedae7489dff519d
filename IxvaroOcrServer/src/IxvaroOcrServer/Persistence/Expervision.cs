/*
 * Reads recognition results from a native OCR engine's memory and builds one page of words, which
 * it saves to a file. SaveWordFile drives the work: InitCurrentPage locks the current page and
 * finds its first region, GetNumSuspects counts suspect characters, and a loop over the region
 * list walks lines, words and characters through recursive helpers. Each helper copies one native
 * record into a struct with CopyMemory. The walk shares static state, so one page must be
 * processed at a time: the region cursor, the page handle, the page-wide counters and the per-word
 * confidence list. The page lock is released after saving, whether or not the save throws.
 */
using System;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using System.IO;
using IxvaroOcrServer.WinAPI;
using UnSafe = IxvaroOcrServer.WinAPI.UnSafe;

using System.Windows.Forms;
using System.Drawing;
namespace IxvaroOcrServer.Persistence
{
	public static class Expervision
	{
		#region Structures
		//=========================================================================

		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
		public struct REChar
		{
			/// <summary>
			/// Address of the next character in the word's list; 0 ends the list, which stops the
			/// recursion in sGetCharsInWord.
			/// </summary>
			public Int32 lpNextChar;
			public Int32 lpPrevChar;
			public RtkRect objRect;
			/// <summary>
			/// Character code; sGetCharsInWord casts it to char and leaves 32 (space) out of
			/// TotalChars.
			/// </summary>
			public Int16 nAscii;
			/// <summary>
			/// Per-character confidence byte, averaged over each word by GetConfidence.
			/// </summary>
			public byte byConfidence;
			public byte byStyle;
			/// <summary>
			/// Fixed-length filler so that Marshal.SizeOf and the field order match the record the
			/// engine writes; this class never reads its text.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=DUMMYTYPE1_SIZE)]
			public string sDummy1;
			public Int16 nOffset;
		}
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
		public struct RELine
		{
			/// <summary>
			/// Next line in the region; 0 ends the recursion in sGetLinesInRegion.
			/// </summary>
			public Int32 lpNextLine;
			public RtkRect objLineRect;
			/// <summary>
			/// Head of this line's word list, passed to sGetWordsInLine.
			/// </summary>
			public Int32 lpFirstWord;
			public Int16 nNumWords;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=DUMMYTYPE6_SIZE)]
			public string sDummy4;
		}
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
		public struct REPage
		{
			/// <summary>
			/// Head of the page's region list; InitCurrentPage stores it in both lpCurReRegion and
			/// lpReRegionHead.
			/// </summary>
			public Int32 lpFirstRegion;
			public Int16 nNumRegions;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=DUMMYTYPE6_SIZE)]
			public string sDummy6;
			public Int32 lpCandidate;
		}
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
		public struct RERegion
		{
			/// <summary>
			/// Next region on the page; the loop in SaveWordFile follows it until it reads 0.
			/// </summary>
			public Int32 lpNextRegion;
			public RtkRect objRect;
			/// <summary>
			/// Head of the region's line list, passed to sGetLinesInRegion.
			/// </summary>
			public Int32 lpFirstLine;
			public Int16 nNumLInes;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=DUMMYTYPE5_SIZE)]
			public string sDummy5;
			public byte byStyle;
		}
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
		public struct REWord
		{
			/// <summary>
			/// Next word in the line; 0 ends the recursion in sGetWordsInLine.
			/// </summary>
			public Int32 lpNextWord;
			/// <summary>
			/// Word bounds, copied edge by edge onto the COcrWord.
			/// </summary>
			public RtkRect objRect;
			/// <summary>
			/// Head of the word's character list, passed to sGetCharsInWord.
			/// </summary>
			public Int32 lpFirstChar;
			public Int16 nNumChars;
			public Int16 nFont;
			public byte byPointSize;
			public byte byNumSpaces;
			public Int16 nStyle;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=DUMMYTYPE3_SIZE)]
			public string sDummy3;
		}
		/// <summary>
		/// Four 16-bit edges, embedded by value in the region, word and char records, so their
		/// marshalled sizes include its eight bytes.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct RtkRect
		{
			public Int16 Left;
			public Int16 Top;
			public Int16 Right;
			public Int16 Bottom;
		}
		private struct RTK_DESKEW_DATA
		{
			public Int16 sAngle;
			public Int16 sXShift;
			public Int16 sXEdge;
			public Int16 sYShift;
			public Int16 sOrigImageHeight;
		}
		private struct RTK_SIMPLE_PRINFO
		{
			public Int16 usPageNumTchChar; // # of touched char.
			public Int16 usPageNumCmbChar; // # of combined char.
			public Int16 usPageNumUntouch; // # char. untouched.
			public Int16 usPageNumUntouchFail; // # unrecognizable char.
		}
		//=========================================================================
		#endregion
		
		#region CONSTANTS
		//=========================================================================
		public const int DUMMYTYPE1_SIZE = 6;
		/// <summary>
		/// Filler length shared by RELine.sDummy4 and REPage.sDummy6.
		/// </summary>
		public const int DUMMYTYPE6_SIZE = 10;
		public const int DUMMYTYPE2_SIZE = 2;
		public const int DUMMYTYPE3_SIZE = 8;
		public const int DUMMYTYPE4_SIZE = 10;
		public const int DUMMYTYPE5_SIZE = 5;
		public const int DUMMYTYPE7_SIZE = 36;
		public const int RTK_ILLEGIBLE_CHAR_1 = 104;
		public const int RTK_ILLEGIBLE_CHAR_2 = 105;
		public const int RTK_ILLEGIBLE_CHAR_3 = 106;
		public const int RTK_ILLEGIBLE_CHAR_4 = 107;
		public const int RTK_ILLEGIBLE_CHAR_5 = 108;
		public const int RTK_ILLEGIBLE_CHAR_6 = 109;
		public const int RTKSUSPECT_STRINGENT = 1;
		public const int RTKSUSPECT_NORMAL = 2;
		public const int RTKSUSPECT_LENIENT = 3;
		public const int RTKSUSPECT_ILLEGIBLE = 4;
		/// <summary>
		/// Style values are single bits and can be combined; bold with italic is 1 | 2 = 3.
		/// </summary>
		public const int RTKSTYLE_BOLD = 1;
		public const int RTKSTYLE_ITALIC = 2;
		public const int RTKSTYLE_UNDERLINE = 4;
		public const int RTKSTYLE_SUPERSCRIPT = 8;
		public const int RTKSTYLE_SUBSCRIPT = 0x10;
		public const int RTKFONT_DEFAULT = 0;
		public const int RTKFONT_SERIF = 1;
		public const int RTKFONT_SANSSERIF = 2;
		public const int RTKFONT_MONO = 3;
		public const int RTKRGN_STYLE_TEXT = 0x11;
		public const int RTKRGN_STYLE_NUMERIC = 0x12;
		public const int RTKRGN_STYLE_PICTURE = 0x20;
		public const int RTKRGN_STYLE_BLACK_ON_WHITE = 0x200;
		public const int RTKRGN_STYLE_WHITE_ON_BLACK = 0x400;
		public const int RTKPAGE_STYLE_TEXT = 0x11;
		public const int RTKPAGE_STYLE_NUMERIC = 0x12;
		/// <summary>
		/// Numbering starts at 1 and each later member is one higher, so RTKEXPORT_ASCII is 2 and
		/// RTKEXPORT_PDF_IMAGEWITHHIDDENTEXT is 18; a member inserted in the middle renumbers
		/// everything after it.
		/// </summary>
		public enum RTKExportFormats
		{
			RTKEXPORT_RTF = 1, // *.rtf
			RTKEXPORT_ASCII, // *.txt
			RTKEXPORT_ASCIILB,
            RTKEXPORT_123V2, // *.wk4
			RTKEXPORT_AMIPRO1_2, // *.sam
			RTKEXPORT_COMMAASCII, // *.csv
			RTKEXPORT_EXCELV2, // *.xls
			RTKEXPORT_SMARTASCII, // *.txt
			RTKEXPORT_WORDWIN, // *.doc
			RTKEXPORT_WP50, // *.doc
			RTKEXPORT_WP51, // *.doc
			RTKEXPORT_NATIVE,
			RTKEXPORT_NATIVE_TEXT,
			RTKEXPORT_TABASCII, // *.txt
			RTKEXPORT_HTML, // *.htm
			RTKEXPORT_PDF_NORMAL, // *.pdf
			RTKEXPORT_PDF_IMAGEONLY, // *.pdf
			RTKEXPORT_PDF_IMAGEWITHHIDDENTEXT, // *.pdf
		}
		/// <summary>
		/// Language values are single bits, so several can be OR-ed together; English with German
		/// gives 0x1 | 0x4 = 0x5.
		/// </summary>
		public const int RTK_ENGLISH = 0x1;
		public const int RTK_FRENCH = 0x2;
		public const int RTK_GERMAN = 0x4;
		public const int RTK_ITALIAN = 0x8;
		public const int RTK_SPANISH = 0x10;
		public const int RTK_PORTUGUESE = 0x20;
		public const int RTK_DANISH = 0x40;
		public const int RTK_DUTCH = 0x80;
		public const int RTK_NORWEGIAN = 0x100;
		public const int RTK_SWEDISH = 0x200;
		public const int RTK_FINNISH = 0x400;
		public const int RTK_POLISH = 0x800;
		public const int RTK_HUNGARIAN = 0x1000;
		/// <summary>
		/// InitCurrentPage compares the result of the page lock call with this value.
		/// </summary>
		public const int NOERROR = 0; // Return codes
		public const int RTKERR_MIN = 0xF000;
		public const int RTKERR_BADCLIENT = 0xF001;
		public const int RTKERR_BADCODEPAGE = 0xF002;
		public const int RTKERR_BADIMAGE = 0xF003;
		public const int RTKERR_BADINDEX = 0xF004;
		public const int RTKERR_BADLINE = 0xF005;
		public const int RTKERR_BADLOCATEOPT = 0xF006;
		public const int RTKERR_BADPAGE = 0xF007;
		public const int RTKERR_BADPARAM = 0xF008;
		public const int RTKERR_BADPATH = 0xF009;
		public const int RTKERR_BADRECOGOPT = 0xF00A;
		public const int RTKERR_BADRECT = 0xF00B;
		public const int RTKERR_BADRGN = 0xF00C;
		public const int RTKERR_BADTYPE = 0xF00D;
		public const int RTKERR_EXPORT = 0xF00E;
		public const int RTKERR_FILENOTFOUND = 0xF00F;
		public const int RTKERR_IMAGE_BILEVEL = 0xF010;
		public const int RTKERR_IMAGE_COMPRESS_TYPE = 0xF011;
		public const int RTKERR_IMAGE_FORMAT = 0xF012;
		public const int RTKERR_IMAGE_LOAD = 0xF013;
		public const int RTKERR_INIT = 0xF014;
		public const int RTKERR_LOADUSERDICT = 0xF015;
		public const int RTKERR_LOCATE_INPROG = 0xF016;
		/// <summary>
		/// Declared as a negative short: as a 16-bit pattern, -4073 is 0xF017, which sits between
		/// RTKERR_LOCATE_INPROG and RTKERR_NOIMAGE4LOCATE, so it equals a short result that carries
		/// that code.
		/// </summary>
		public const short RTKERR_LOCATEDONE = -4073;
		public const int RTKERR_NOIMAGE4LOCATE = 0xF018;
		public const int RTKERR_NOMEMORY = 0xF019;
		public const int RTKERR_NOTEXT = 0xF01A;
		/// <summary>
		/// Same 16-bit form: -4068 is the pattern 0xF01C.
		/// </summary>
		public const short RTKERR_RECOGNIZEDONE = -4068;
		public const int RTKERR_TERM = 0xF01D;
		public const int RTKERR_IMAGE_RESOLUTION = 0xF01E;
		public const int RTKERR_IMAGE_TOOWIDE = 0xF01F;
		public const int RTKERR_IMAGE_TOONARROW = 0xF020;
		public const int RTKERR_IMAGE_TOOSHORT = 0xF021;
		public const int RTKERR_IMAGE_LOCKED = 0xF022;
		public const int RTKERR_IMAGE_NOTLOCK = 0xF023;
		public const int RTKERR_PAGE_NOTLOCK = 0xF024;
		public const int RTKERR_IMAGE_DISCARDED = 0xF025;
		public const int RTKERR_CLIENT_BUSY = 0xF026;
		public const int RTKERR_PAGE_LOCKED = 0xF027;
		public const int RTKERR_IMAGE_NOWHERE = 0xF028;
		public const int RTKERR_RTKDAT_NOTFOUND = 0xF029;
		public const int RTKERR_DICT_NOTFOUND = 0xF02A;
		public const int RTKERR_IMAGE_WIDTH = 0xF02B;
		public const int RTKERR_IMAGE_HEIGHT = 0xF02C;
		public const int RTKERR_RECOGNIZE_INPROG = 0xF02D;
		public const int RTKERR_NO_TEXT_REGION = 0xF02E;
		public const int RTKERR_FORMAT_NATIVE = 0xF02F;
		public const int RTKERR_NOIMAGE4DESKEW = 0xF030;
		public const int RTKERR_DESKEWDONE = 0xF031;
		public const int RTKERR_PAGE_OFFLIMIT = 0xF032;
		public const int RTKERR_DISKFULL = 0xF033;
		public const int RTKERR_EXPORT_TIMEOUT = 0xF034;
		public const int RTKERR_PICT_NOMEMORY = 0xF035;
		public const int RTKERR_SEGMENT_INPROG = 0xF036;
		public const int RTKERR_SEGMENTDONE = 0xF037;
		public const int RTKERR_AUTOROTATEDONE = 0xF038;
		public const int RTKERR_WRONGCUSTOMERID = 0xF039;
		public const int RTKERR_BADEXPORTOPT = 0xF040;
		public const int RTKERR_BINARIZE_INPROG = 0xF041;
		public const int RTKERR_BINARIZEDONE = 0xF042;
		public const int RTKERR_MAX = 0xF043;
		public const int RTKERR_USERCANCEL = 0xF050;
		public const int RTKBINARIZE_NONE = 0;
		public const int RTKBINARIZE_INPROG = 1;
		public const int RTKBINARIZE_DONE = 2;
		public const int RTKDESKEW_NONE = 0;
		public const int RTKDESKEW_INPROG = 1;
		public const int RTKDESKEW_DONE = 2;
		public const int RTKAUTOROTATE_NONE = 0;
		public const int RTKAUTOROTATE_INPROG = 1;
		public const int RTKAUTOROTATE_DONE = 2;
		public const int RTKAUTOROTATE_0 = 0x04;
		public const int RTKAUTOROTATE_90 = 0x08;
		public const int RTKAUTOROTATE_180 = 0x10;
		public const int RTKAUTOROTATE_270 = 0x20;
		public const int RTKLOCATE_NONE = 0;
		public const int RTKLOCATE_NORMAL = 1;
		public const int RTKLOCATE_FORCESINGLE = 2;
		public const int RTKLOCATE_MANUAL = 3;
		public const int RTKLOCATE_INPROG = 4;
		public const int RTKLOCATE_TEXTONLY = 5;
		public const int RTKLOCATE_TEXTPICT = 6;
		public const int RTKRECOGNIZE_NONE = 0x01;
		public const int RTKRECOGNIZE_INPROG = 0x02;
		public const int RTKRECOGNIZE_NORMAL = 0x03;
		public const int RTKRECOGNIZE_DQDM = 0x04;
		public const int RTKRECOGNIZE_DEGRADED = 0x80;
		public const int RTKRECOGNIZE_NODEGRADED = 0x40;
		/// <summary>
		/// Each quality value joins a recognize method with a degraded flag: 0x43 is
		/// RTKRECOGNIZE_NORMAL 0x03 | RTKRECOGNIZE_NODEGRADED 0x40, and 0x84 is RTKRECOGNIZE_DQDM
		/// 0x04 | RTKRECOGNIZE_DEGRADED 0x80.
		/// </summary>
		public const int RTKQUALITY_NORMAL = 0x43;
		public const int RTKQUALITY_NORMAL_DEGRADED = 0x83;
		public const int RTKQUALITY_DOTMATRIX = 0x44;
		public const int RTKQUALITY_DOTMATRIX_DEGRADED = 0x84;
		/// <summary>
		/// Its value 0x64 is 100, and the confidence formula in ListRegions uses it as the 100 of a
		/// percentage.
		/// </summary>
		public const int RTKEXPORT_PICT_EMBEDDED = 0x64;
		public const int RTKEXPORT_PICT_FILE = 0x65;
		public const int RTKEXPORT_NOSPLIT = 0x66;
		public const int RTKEXPORT_SPLITONBLANK = 0x67;
		public const int RTKEXPORT_SPLITEVERYPAGE = 0x68;
		public const int RTK_CPANSI = 1;
		public const int RTK_CPOEM = 2;
		public const int RTKIMAGE_TYPETIFF = 1;
		public const int RTKIMAGE_TYPEPCX = 2;
		public const int RTKIMAGE_TYPEDCX = 3;
		public const int RTKIMAGE_TYPEBMP = 4;
		public const int RTKIMAGE_TYPEJPEG = 5;
		public const int RTKIMAGE_TYPEDJVU = 6;
		/// <summary>
		/// Orientation is held in the top two bits of a byte: 0x40, 0x80 and 0xC0, with 0 for
		/// portrait.
		/// </summary>
		public const int RTKIMAGE_PORTRAIT = 0x00;
		public const int RTKIMAGE_LANDSCAPE = 0x40;
		public const int RTKIMAGE_FLIPPEDPORTRAIT = 0x80;
		public const int RTKIMAGE_FLIPPEDLANDSCAPE = 0xC0;
		
		//=========================================================================
		#endregion
		
		
		#region Vars DEclarations
		//=========================================================================
		public static Int32 PRTKCLIENT;
		/// <summary>
		/// Page handle set by RTKClientPageNLock in InitCurrentPage; the region counts and lookups
		/// in GetNumSuspects and ListRegions read it.
		/// </summary>
		public static Int32 pRTKPage;
		public static Int16 hInst;
		public static Int16 bNumberStyle;
		public static Int16 bDegraded;
		public static Int16 usLocateMethod;
		public static Int16 usRecognizeMethod;
		/// <summary>
		/// Index of the page that InitCurrentPage locks and UnlockPage releases; ListRegions prints
		/// it plus one.
		/// </summary>
		public static Int16 usPageCur;
		public static string ucFileName;
		public static Int16 iRTKInit;
		public static Int16 fmtIndex;
		public static string BaseDir;
		public static string RTKPath;
		public static string CustomerID;
		/// <summary>
		/// Region cursor shared by several methods: GetNumSuspects and ListRegions overwrite it
		/// with engine region handles, so SaveWordFile resets it from lpReRegionHead before walking
		/// the list.
		/// </summary>
		public static int lpCurReRegion;
		/// <summary>
		/// Address of the first region, saved by InitCurrentPage so that the walk can restart after
		/// the cursor has been reused.
		/// </summary>
		public static int lpReRegionHead;
		/// <summary>
		/// Confidence bytes of the word being read, keyed by fresh Guids so that equal values each
		/// keep their own entry; sGetWordsInLine replaces the list for every word.
		/// </summary>
		private static OrderedDictionary ConfLevels;
		//=========================================================================
		#endregion
		
		
		#region Additional Extraction Methods
		//=========================================================================
		private static int GetNumSuspects()
		{
			int lpCurLine = 0;
			int NumLines = 0;
			int NumWords = 0;
			int NumSuspects = 0;
			int NumRegions = 0;
			int lpCurWord = 0;
			int i = 0;
			try
			{
				{
					// Needs pRTKPage already locked. Walks every line of every region through the
					// engine's index calls and sums the per-line suspect counts; any exception is
					// swallowed and the sum reached so far is returned.
					NumRegions = SafeInvoke.rtk.RTKPageRgnTotalGet(pRTKPage);
					for (i = 0; i < NumRegions; i++)
					{
						// Reuses the shared lpCurReRegion as its region handle, which is why
						// SaveWordFile resets the cursor afterwards.
						lpCurReRegion = SafeInvoke.rtk.RTKPageRgnNGet(pRTKPage, (short) i);
						NumLines = SafeInvoke.rtk.RTKRgnLineTotalGet(lpCurReRegion);
		
						//process each line in a region
						for (lpCurWord = 0; lpCurWord < NumLines; lpCurWord++)
						{
							// Here lpCurWord is the line index within the region, cast to short
							// for the call.
							lpCurLine = SafeInvoke.rtk.RTKRgnLineNGet(lpCurReRegion, (short) lpCurWord);
							NumSuspects += SafeInvoke.rtk.RTKLineSuspectTotalGet(lpCurLine);
						}
					}
				}
			}
			catch (Exception)
			{
			}
			return NumSuspects;
		}
		private static void ListRegions()
		{
			// Buffer of 1024 NUL characters; for each line it becomes a new string that the engine
			// fills by reference, and TrimNull then cuts the string at the first NUL.
			char[] sSuspect = new char[1024];
			string lpCurText = string.Empty;
			string lpKeyCands = null;
			short NoOfLines = 0;
			short NoOfWords = 0;
			short NoOfSuspects = 0;
			int lpCurLine = 0;
			int Region = 0;
			int Line = 0;
			StreamWriter OutStream;
			int TotalCharacters = 0;
			int TotalSuspects = 0;
			short Confidence = 0;
			try
			{
				// Opens the report in append mode, so each call adds one page's report after the
				// earlier ones.
				OutStream = new StreamWriter("C:\\Suspects.txt", true);
	
				// get number of regions on page
				NoOfLines = SafeInvoke.rtk.RTKPageRgnTotalGet(pRTKPage);
				
				//process each line in a region
				for (Region = 0; Region <= NoOfLines - 1; Region++)
				{
					
					//get a pointer the region being processed
					lpCurReRegion = SafeInvoke.rtk.RTKPageRgnNGet(pRTKPage, (short) Region);
					
					// get number of text lines in the current region
					NoOfWords = SafeInvoke.rtk.RTKRgnLineTotalGet(lpCurReRegion);
					// NoOfLines holds the region count and NoOfWords the line count of the current
					// region, so these two loops cover every line of the page.
					for (Line = 0; Line <= NoOfWords - 1; Line++)
					{
						
						//get a pointer to currently processed text line
						lpCurLine = SafeInvoke.rtk.RTKRgnLineNGet(lpCurReRegion, (short) Line);
						
						//retrieve the current text line
						lpKeyCands = new string(sSuspect);
						SafeInvoke.rtk.RTKLineTextGet(lpCurLine, ref lpKeyCands);
						// Trim(null) strips leading and trailing white space once the NUL padding
						// has been removed.
						lpCurText = TrimNull(lpKeyCands).Trim(null);
		
						//write it to the file
						OutStream.WriteLine(lpCurText);
		
						//update total character count
						lpCurText = lpCurText.Replace(" ", "");
						// Characters are counted with all spaces removed; a line "ab cd" adds 4.
						TotalCharacters += lpCurText.Length;
		
						//how many suspects on the line
						NoOfSuspects = SafeInvoke.rtk.RTKLineSuspectTotalGet(lpCurLine);
						TotalSuspects += NoOfSuspects;
					}
					// A blank line separates the regions in the report.
					OutStream.WriteLine(string.Empty);
				}
				OutStream.WriteLine(new string('*', 70));
				// usPageCur is zero-based, so index 0 is reported as Page 1.
				OutStream.WriteLine("*   Page " + (usPageCur + 1).ToString() + ", Total Chars = " + TotalCharacters.ToString() + ", Suspects = " + TotalSuspects.ToString() + ", Confidence = ");
	
				// With no characters the ratio is undefined, so NA is written in place of a
				// percentage.
				if (TotalCharacters != 0)
				{
					// Confidence is 100 minus the suspect percentage, and Convert.ToInt16 rounds
					// halves to even: 5 suspects over 200 characters gives 2.5, which rounds to 2,
					// so 98 is written.
					Confidence = Convert.ToInt16(RTKEXPORT_PICT_EMBEDDED - Convert.ToInt16(((double) TotalSuspects / TotalCharacters) * RTKEXPORT_PICT_EMBEDDED));
					OutStream.WriteLine(Confidence.ToString() + "%");
				}
				else
				{
					OutStream.WriteLine("NA");
				}
				OutStream.WriteLine(new string('*', 70));
				OutStream.Close();
			}
			catch (Exception ex)
			{
				// Any failure, including failure to open the file, is shown in a message box and
				// not thrown.
				MessageBox.Show("Error listing regions to file: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
		}
		/// <summary>
		/// Builds a COcrPage from the current page's words and saves it to outfile; it returns
		/// without writing if the page cannot be locked or its page record is 0 or unreadable.
		/// </summary>
		public static void SaveWordFile(string outfile)
		{
			
			if (!InitCurrentPage())
			{
				return;
			}
			// Both counters cover the whole page: TotalChars restarts here and grows inside
			// sGetCharsInWord, while TotalSuspects comes from the engine in one pass.
			TotalChars = 0;
			TotalSuspects = GetNumSuspects();
			// GetNumSuspects has just overwritten the shared cursor, so it is pointed back at the
			// first region.
			lpCurReRegion = lpReRegionHead;
	
			CurPage = new COcrPage();
			CurPage.PageNo = Global.ActualPage;
			
			//Clean-up
			if (Global.ActualPage == 1)
			{
				// Only the first page clears an existing output file; its attributes are set to
				// Normal first so that a read-only file can still be deleted.
				if (File.Exists(outfile))
				{
					var fi = new FileInfo(outfile);
					fi.Attributes = FileAttributes.Normal;
					File.Delete(outfile);
				}
			}
			
			// process each region on the page
			do
			{
				RERegion CurRegion;
				// If the address is 0 or fails the check, CurRegion stays default with
				// lpNextRegion 0, so the loop handles one empty region and stops.
				bGetRERegion(lpCurReRegion, out CurRegion);
				// The returned text is discarded; the walk matters because it adds each non-empty
				// word to CurPage.Words.
				sGetRegionsInPage(CurRegion);
				lpCurReRegion = CurRegion.lpNextRegion;
			} while (lpCurReRegion != 0);
			
			try
			{
				// Without any characters, the page confidence keeps its default.
				if (TotalChars != 0)
				{
					// Same formula as in ListRegions: 3 suspects over 40 characters gives 7.5,
					// which rounds half-to-even to 8, for a confidence of 92.
					CurPage.Confidence = (short) (RTKEXPORT_PICT_EMBEDDED - Convert.ToInt16((TotalSuspects / (double) TotalChars) * 100));
				}
				CurPage.SaveToFile(outfile);
			}
			catch
			{
				UnlockPage();
				CurPage = null;
				// A bare throw rethrows the original exception with its stack trace.
				throw;
			}
			
			// The page is unlocked here after a successful save; the catch above unlocks it before
			// passing the error on.
			UnlockPage();
			CurPage = null;
		}
		/// <summary>
		/// Page under construction; it is set only between the start of SaveWordFile and its
		/// unlock, and sGetWordsInLine adds words to it.
		/// </summary>
		private static COcrPage CurPage;

		/// <summary>
		/// Releases the page at usPageCur, so usPageCur must still name the page that
		/// InitCurrentPage locked.
		/// </summary>
		private static void UnlockPage()
		{
			SafeInvoke.rtk.RTKClientPageNUnlock(PRTKCLIENT, usPageCur);
		}
		//get region
		private static bool bGetRERegion(int lpThisRegion, out RERegion objRegion)
		{
			bool function_return = false;
			int lSize = 0;
			try
			{
				objRegion = new RERegion();
				// A zero address means the end of a list: the default struct comes back with
				// false, and its pointer fields are all 0, so callers stop walking.
				if (lpThisRegion != 0)
				{
					// IsBadCodePtr must report 0 before the address is read; otherwise the result
					// stays false with the default struct.
					if (SafeInvoke.kernel32.IsBadCodePtr(lpThisRegion) == 0)
					{
						// Marshal.SizeOf gives the marshalled size with the fillers included, so
						// CopyMemory copies the whole native record into the struct.
						lSize = Marshal.SizeOf(typeof(RERegion));
						RERegion region;
						UnSafe.kernel32.CopyMemory(out region, lpThisRegion, lSize);
						objRegion = region;
						function_return = true;
					}
				}
			}
			catch (Exception ex)
			{
				// Errors are shown in a message box and reported through the false result, not
				// thrown.
				function_return = false;
				objRegion = new RERegion();
				MessageBox.Show(ex.Message, Application.ProductName);
			}
			return function_return;
		}
		//get line
		private static bool bGetRELine(int lpThisLine, out RELine objLine)
		{
			bool function_return = false;
			int lSize = 0;
			try
			{
				objLine = new RELine();
				if (lpThisLine != 0)
				{
					if (SafeInvoke.kernel32.IsBadCodePtr(lpThisLine) == 0)
					{
						lSize = Marshal.SizeOf(typeof(RELine));
						RELine line;
						UnSafe.kernel32.CopyMemory(out line, lpThisLine, lSize);
						objLine = line;
						function_return = true;
					}
				}
			}
			catch (Exception ex)
			{
				function_return = false;
				objLine = new RELine();
				MessageBox.Show(ex.Message, Application.ProductName);
			}
			return function_return;
		}
		//get word
		private static bool bGetREWord(int lpThisWord, out REWord objWord)
		{
			bool function_return = false;
			int lSize = 0;
			// The out value is set before the try here, so it is already default if the copy
			// throws.
			objWord = new REWord();
			try
			{
				if (lpThisWord != 0)
				{
					if (SafeInvoke.kernel32.IsBadCodePtr(lpThisWord) == 0)
					{
						lSize = Marshal.SizeOf(typeof(REWord));
						REWord word;
						UnSafe.kernel32.CopyMemory(out word, lpThisWord, lSize);
						objWord = word;
						function_return = true;
					}
				}
			}
			catch (Exception ex)
			{
				function_return = false;
				MessageBox.Show(ex.Message, Application.ProductName);
			}
			return function_return;
		}
		//get char
		private static bool bGetREChar(int lpThisChar, out REChar objChar)
		{
			bool function_return = false;
			int lSize = 0;
			// As in bGetREWord, the default is assigned before any read can fail.
			objChar = new REChar();
			try
			{
				if (lpThisChar != 0)
				{
					if (SafeInvoke.kernel32.IsBadCodePtr(lpThisChar) == 0)
					{
						lSize = Marshal.SizeOf(typeof(REChar));
						REChar character;
						UnSafe.kernel32.CopyMemory(out character, lpThisChar, lSize);
						objChar = character;
						function_return = true;
					}
				}
			}
			catch (Exception ex)
			{
				function_return = false;
				MessageBox.Show(ex.Message, Application.ProductName);
			}
			return function_return;
		}
		//get page
		private static bool bGetREPage(int lpThisPage, out REPage objPage)
		{
			bool function_return = false;
			int lSize = 0;
			try
			{
				objPage = new REPage();
				if (lpThisPage != 0)
				{
					if (SafeInvoke.kernel32.IsBadCodePtr(lpThisPage) == 0)
					{
						lSize = Marshal.SizeOf(typeof(REPage));
						REPage page;
						UnSafe.kernel32.CopyMemory(out page, lpThisPage, lSize);
						objPage = page;
						function_return = true;
					}
				}
			}
			catch (Exception ex)
			{
				function_return = false;
				objPage = new REPage();
				MessageBox.Show(ex.Message, Application.ProductName);
			}
			return function_return;
		}
		//get characters in a word
		private static string sGetCharsInWord(int lpCharList)
		{
			string function_return = string.Empty;
			try
			{
				REChar objChar;
				// A failed read adds nothing; the characters that earlier calls gathered are kept
				// by those calls.
				if (!bGetREChar(lpCharList, out objChar))
				{
					return function_return;
				}
				// Spaces (code 32) are left out of TotalChars, but their confidence still counts
				// in the word's average.
				if (objChar.nAscii != 32)
				{
					TotalChars += 1;
				}
				ConfLevels.Add(Guid.NewGuid(), objChar.byConfidence);
				if (objChar.lpNextChar == 0)
				{
					function_return = ((char) objChar.nAscii).ToString();
				}
				else
				{
					// Recursion follows lpNextChar, one stack frame per character, and puts this
					// character in front: A then B gives "AB".
					function_return = ((char) objChar.nAscii).ToString() + sGetCharsInWord(objChar.lpNextChar);
				}
			}
			catch (Exception)
			{
				// Each level catches its own errors, so a failure drops only this character and
				// the ones after it; outer calls still put their characters in front.
				function_return = string.Empty;
			}
			return function_return;
		}
		/// <summary>
		/// Averages the current word's confidence bytes, and Math.Round rounds halves to even: 90,
		/// 95 and 96 sum to 281 and average 93.67, giving 94. It is called only after a non-empty
		/// word was read, so ConfLevels holds at least one entry.
		/// </summary>
		private static short GetConfidence()
		{
			int totalConfidence = 0;
			foreach ( byte bvalue in ConfLevels.Values) {
				totalConfidence += Convert.ToInt32(bvalue);
			}
			double Avg = Math.Round((double) (totalConfidence / (double) ConfLevels.Count));
			return (short) Avg;
		}
		/// <summary>
		/// Running count of non-space characters on the page, the divisor for the page confidence.
		/// </summary>
		private static long TotalChars;
		private static long TotalSuspects;
		// aggregate suspect (low in confidence) count
		//get words
		private static string sGetWordsInLine(int lpWordList)
		{
			string function_return = "";
			REWord objWord;
			string sWord = "";
			COcrWord CurWord = new COcrWord();
			try
			{
				// The read result is ignored: on failure objWord is default, so lpFirstChar and
				// lpNextWord are 0, the word is empty and recursion stops.
				bGetREWord(lpWordList, out objWord);
				//Get confidence for each word
				ConfLevels = new OrderedDictionary(StringComparer.OrdinalIgnoreCase);
				sWord = sGetCharsInWord(objWord.lpFirstChar);
				// Empty words still join the returned text but are not added to CurPage.Words.
				if (sWord.Length != 0)
				{
					CurWord.Text = sWord;
					CurWord.Confidence = GetConfidence();
					CurWord.Left = objWord.objRect.Left;
					CurWord.Top = objWord.objRect.Top;
					CurWord.Right = objWord.objRect.Right;
					CurWord.Bottom = objWord.objRect.Bottom;
					CurPage.Words.Add(CurWord);
				}
				
				if (objWord.lpNextWord == 0)
				{
					function_return = sWord;
				}
				else
				{
					// Words are joined with one space as the recursion follows lpNextWord.
					function_return = sWord + " " + sGetWordsInLine(objWord.lpNextWord);
				}
			}
			catch (Exception)
			{
				function_return = string.Empty;
			}
			return function_return;
		}
		private static string sGetLinesInRegion(int lpLineList)
		{
			string function_return = "";
			RELine objLine;
			string sLine = "";
			try
			{
				// As with words, a failed read leaves default fields, which gives an empty line
				// and ends the recursion.
				bGetRELine(lpLineList, out objLine);
				sLine = sGetWordsInLine(objLine.lpFirstWord);
				if (objLine.lpNextLine == 0)
				{
					function_return = sLine;
				}
				else
				{
					// Lines are joined with Environment.NewLine in list order.
					function_return = sLine + Environment.NewLine + sGetLinesInRegion(objLine.lpNextLine);
				}
			}
			catch (Exception)
			{
				function_return = string.Empty;
			}
			return function_return;
		}
		/// <summary>
		/// Returns the text before the first NUL, or the whole string if it has none: "AB\0\0"
		/// gives IndexOf 2, iNull 3 and Substring(0, 2) = "AB".
		/// </summary>
		internal static string TrimNull(string sText)
		{
			int iNull = sText.IndexOf("\0") + 1 ;
			if (iNull == 0)
			{
				return sText;
			}
			else
			{
				return sText.Substring(0, Math.Min(iNull - 1, sText.Length));
			}
		}
		/// <summary>
		/// Returns the text of CurRegion's own lines only; the loop in SaveWordFile moves on to the
		/// next region itself.
		/// </summary>
		private static string sGetRegionsInPage(RERegion CurRegion)
		{
			string function_return = string.Empty;
			try
			{
				if (CurRegion.lpNextRegion == 0)
				{
					function_return = sGetLinesInRegion(CurRegion.lpFirstLine);
				}
				else
				{
					RERegion objRegion;
					bGetRERegion(CurRegion.lpNextRegion, out objRegion);
					function_return = sGetLinesInRegion(CurRegion.lpFirstLine);
				}
			}
			catch (Exception ex)
			{
				function_return = string.Empty;
				MessageBox.Show(ex.Message, Application.ProductName);
			}
			return function_return;
		}
		/// <summary>
		/// Locks page usPageCur, reads its REPage record and points both region fields at the first
		/// region; it returns false with the page unlocked if the lock fails or the record address
		/// is 0 or unreadable.
		/// </summary>
		private static bool InitCurrentPage()
		{
			// An unlock is issued before locking, so the page starts from a released state.
			SafeInvoke.rtk.RTKClientPageNUnlock(PRTKCLIENT, usPageCur);
			
			if (SafeInvoke.rtk.RTKClientPageNLock(PRTKCLIENT, usPageCur, ref pRTKPage) == NOERROR)
			{
				REPage objPage;
				// Despite its name, this holds the address of the page record, not of a region.
				int lpCurReRegion1 = SafeInvoke.rtk.RTKPageREPageGet(pRTKPage);
				if (lpCurReRegion1 != 0 && bGetREPage(lpCurReRegion1, out objPage))
				{
					lpCurReRegion = objPage.lpFirstRegion;
					lpReRegionHead = lpCurReRegion;
					return true;
				}
			}
			UnlockPage();
			return false;
		}
		#endregion
	}
}
