/*
 * Holds process-wide OCR job state in static fields and writes recognized text, one page at a
 * time, into a single output file. GetPageCount runs first: it reads the selected records into
 * SinglePageFiles, PageNumbers and BatesNumbers, which AppendCurrentPage and GetPageStamp later
 * index. For each page the caller sets CurrentPage, ActualPage and OutputText and calls
 * AppendCurrentPage. That method uses WritePage to lay out the text, its stamp and a form feed,
 * and fills skipped pages with a placeholder when RangeFlag is set. LoadSharedSettings fills the
 * stamp and advanced OCR flags from the INI file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using IxvaroOcrServer.Extentions;
using IxvaroOcrServer.Interfaces;

namespace IxvaroOcrServer.Persistence
{
    public static class Global
    {
        #region Variables
        
        public static bool RetainPictures = false;
        
        public static bool IsMultipageImage;
        public static bool SinglePageFlag = false;
        public static bool ResumeOcrsFlag;
        public static bool ResumeFromCrash;

        public static string PageRange;
        public static bool RangeFlag;
        public static string[] SinglePageFiles;
        /// <summary>
        /// One-based record numbers of the selected pages, in record order; AppendCurrentPage reads
        /// the previous entry to find the gap before the current page.
        /// </summary>
        public static short[] PageNumbers;
        /// <summary>
        /// Indexed by record number minus one, with one entry per record whether selected or not.
        /// </summary>
        public static string[] BatesNumbers;

        /// <summary>
        /// Record count of the whole source: WritePage emits a form feed after every page below it,
        /// and range filling writes placeholders up to it.
        /// </summary>
        public static int PageCount;
        public static int TotalPages;
        /// <summary>
        /// One-based position among the selected pages; it equals TotalPages on the last one.
        /// </summary>
        public static int CurrentPage;
        /// <summary>
        /// Record number of the page being written, taken from PageNumbers.
        /// </summary>
        public static short ActualPage;
        public static string OutputText;
        public static bool ResumeOcrFlag = false;
        public static bool isOverwriteOutput; //#50540 overwrite the original OCR text file if it already exists.

        /*
         * OCR Settings
         */
        public static bool EnableAsyncProcessing = false;
        public static bool EnableAutoTextOutput = false;
        public static bool EnableWordLocationOutput = false;
        public static bool EnableErrorOnNoText = false;

        public static string OcrSource;
        public static string OcrDest;
        /// <summary>
        /// An empty value makes AppendCurrentPage derive it from OcrDest through GetAnsiFilename
        /// and keep it for later pages.
        /// </summary>
        public static string OcrDestAnsi;

        public static string OcrDestRoot;

        public static bool PageStampFlag = false;
        /// <summary>
        /// 1 stamps the page number, 2 the Bates ID, and any other value both.
        /// </summary>
        public static int PageStampMode = 0;
        /// <summary>
        /// 2 puts the stamp above the text and 1 below it; any other value writes no stamp even
        /// when PageStampFlag is set.
        /// </summary>
        public static int PageStampPos = 0;
        public static string PageStampText;
        public static bool CustomStampFlag = false;

        public static string AbbyyActivationFile;

        //#49748
        public static bool gbToUTF8 = false;

        public const string MSG_OCR_CANCEL          = "Recognition process was cancelled by user";
        public const string LEXIS_DATA_DIR          = @"ZalsaRen\IXVARO PreDiscovery";
        public const int ERR_ENGINE_NOT_SPECIFIED   = 7903;
        public const string INI_FILE                = "ixvaro50.ini";
        #endregion Variables

        #region Functions
        public static void AddOcrFormat(ref COMCollection p_Formats, int p_ID, string p_Name, string p_DefaultExt, IDictionary<string, OcrSetting> p_ExtendedProps = null)
        {
            OcrFormat fmt = new OcrFormat(p_ID, p_Name, p_DefaultExt, IxvaroOcrServer.Interfaces.OcrSettingTypes.OCR_OUTPUT_FORMAT);

            if (p_ExtendedProps != null)
                fmt.ExtendedProperties = p_ExtendedProps;

            // Each format is keyed by the decimal string of its ID.
            p_Formats.Add(fmt, Convert.ToString(p_ID));
        }

        public static void AddOcrSetting(ref COMCollection p_Settings, OcrSettingTypes p_Type, int p_ID, string p_Name, IDictionary<string, string> p_ExtendedProps = null)
        {
            OcrSetting newSetting = new OcrSetting(p_ID, p_Name, p_Type);

            if (p_ExtendedProps != null)
                newSetting.ExtendedProperties = p_ExtendedProps;

            // Each setting is keyed by the decimal string of its ID.
            p_Settings.Add(newSetting, Convert.ToString(p_ID));
        }

        public static int AppendCurrentPage(bool ErrorFlag = false)
        {
            int OcrResult = 0;
            int PageFrom = 0; // in case of -r option was missing, start from 1st page, otherwise (zero-based): 0 + 1 = 1st page
            string Error = "";
            string Output = "";

            try
            {
                Error = "\t(Page was not flagged for OCR)";
                if (ErrorFlag) {
                    Output = "\t(Error occurred while OCRing this page)";
                } else {
                    Output = OutputText;
                }

                if (string.Equals(OcrDestAnsi, "", StringComparison.OrdinalIgnoreCase))
                    OcrDestAnsi = OcrDest.GetAnsiFilename();

                StreamWriter sw;
                // Only the first selected page of a fresh run may truncate the file; every later
                // page, and every page of a resumed run, appends.
                if (CurrentPage > 1 || ResumeOcrFlag) {
                    sw = new StreamWriter(OcrDestAnsi, true);
                } else {
                    // Open OCR output file in Ansi/Unicode format
                    sw = new StreamWriter(OcrDestAnsi, !isOverwriteOutput); //#50540, #50450 overwrite the original OCR text file if it already exists.
                }

                //----- Append text file -----

                // First write blank rows for range flag

                if (RangeFlag)
                {
                    // A resumed run writes no gap placeholders before its first page and then
                    // clears the flag, so later pages fill gaps as usual.
                    if (ResumeOcrFlag)
                    {
                        ResumeOcrFlag = false;
                    }
                    else
                    {
                        // With PageNumbers {2, 5}, the first call (ActualPage 2) keeps PageFrom 0
                        // and writes placeholder page 1. The second call (CurrentPage 2,
                        // ActualPage 5) takes PageFrom 2 and writes placeholders for pages 3 and
                        // 4.
                        if (CurrentPage > 1)
                            PageFrom = PageNumbers[CurrentPage - 2]; // zero-based

                        for (int p = PageFrom + 1; p <= ActualPage - 1; p++)
                        {
                            WritePage(ref sw, p, Error);
                        }
                    }
                }

                WritePage(ref sw, ActualPage, Output);

                // After the last selected page, records beyond it up to PageCount get
                // placeholders, so the file holds one entry per record.
                if (CurrentPage == TotalPages && RangeFlag)
                {
                    for (int p = ActualPage + 1; p <= PageCount; p++)
                    {
                        WritePage(ref sw, p, Error);
                    }
                }

                //----- -----

                sw.Close();
                return OcrResult;
            }
            catch
            {
                // OcrResult stays 0 on every path, and any exception while opening or writing is
                // swallowed and also returns 0.
                return OcrResult;
            }
        }

        /// <summary>
        /// With a top stamp a page is written as: a blank line (except on page 1), the stamp, a
        /// blank line, the text, a blank line. With a bottom stamp: text, blank, stamp, blank.
        /// Without stamping: blank, text, blank.
        /// </summary>
        private static void WritePage(ref StreamWriter writer, int pageNo, string textPage)
        {
            if (PageStampFlag) {
                if (PageStampPos == 2) {
                    // Position TOP
                    if (pageNo > 1)
                    {
                        writer.WriteLine(string.Empty);
                    }
                    writer.WriteLine(GetPageStamp(pageNo));
                    writer.WriteLine(string.Empty);
                }
                writer.WriteLine(textPage);
                writer.WriteLine(string.Empty);
                if (PageStampPos == 1) {
                    // Position Bottom
                    writer.WriteLine(GetPageStamp(pageNo));
                    writer.WriteLine(string.Empty);
                }
            } else {
                writer.WriteLine(string.Empty);
                writer.WriteLine(textPage);
                writer.WriteLine(string.Empty);
            }
            // ^L for all pages except the last one
            if (pageNo < PageCount)
                writer.WriteLine("\f");
        }

        /// <summary>
        /// First index 1, 2 and 3 give each record's selected flag, full path and Bates number.
        /// Record indices 1 through GetLength(1) are read, so the record dimension must start at 1
        /// or the last read goes out of range. Returns the number of selected records.
        /// </summary>
        public static int GetPageCount(object[,] Files)
        {
            int TotalPages = 0; // total page

            int nTotalRecords = Files.GetLength(1);

            // Records whose flag converts to true are kept, in record order.
            var RecCount = from i in Enumerable.Range(1, nTotalRecords) where Convert.ToBoolean(Files[1, i]) select i;
            TotalPages = RecCount.Count();

            SinglePageFiles = new string[TotalPages];
            PageNumbers = new short[TotalPages];
            BatesNumbers = new string[nTotalRecords]; // record-based (not page-based)


            SinglePageFiles = (from s in RecCount select Convert.ToString(Files[2, s])).ToArray(); // 2 = full path, in each row store full path per record
            // Numbered by the picked records' positions. Picking records 2 and 5 gives {2, 5}.
            PageNumbers = (from x in RecCount select (short)x).ToArray();
            // Bates numbers are kept for every record, not just the selected ones, because
            // GetPageStamp indexes them by record number.
            BatesNumbers = (from x in Enumerable.Range(1, nTotalRecords) select Convert.ToString(Files[3, x])).ToArray();// 3 = bates from Metadata, Files: 3 columns x rec#

            int result = TotalPages;
            IsMultipageImage = IsMultipageSource(SinglePageFiles);

            return result;
        }

		/// <summary>
		/// Selected entries whose first two paths match, ignoring case, mean one multipage file
		/// supplies the pages; only the first two entries are compared.
		/// </summary>
		internal static bool IsMultipageSource(string[] Files) {
			return (Files.Length > 1 && string.Equals(Files[0], Files[1],  StringComparison.OrdinalIgnoreCase));
		}

        private static string GetPageStamp(int PageNo)
        {
            string Stamp = "";

            // PageNo is a record number, so the zero-based lookup uses PageNo - 1.
            string ID = BatesNumbers[PageNo - 1].Trim();
            if (ID.Length == 0)
                ID = "(Unspecified)";

            if (CustomStampFlag)
            {
                // &[begdoc#] takes the first record's Bates number on every page. For example,
                // "Page &[page] of &[pages]" with PageNo 3 and PageCount 10 becomes "Page 3 of
                // 10".
                Stamp = BatesNumbers[0].Trim();

                var s = PageStampText.Replace("&[page]",    PageNo.ToString())
                                    .Replace("&[pages]",    PageCount.ToString())
                                    .Replace("&[page id]",  ID)
                                    .Replace("&[begdoc#]",  Stamp)
                                    .Replace("<cr>",        Environment.NewLine)
                                    .Replace("<tab>",       "\t");

                return s;

            }
            else
            {
                // For ID ABC001 on page 4, mode 1 gives " <<< Page 4 >>>", mode 2 gives " <<<
                // ABC001 >>>", and any other mode gives " <<< ABC001 / 4 >>>".
                if (PageStampMode == 1)
                {
                    return " <<< Page " + PageNo + " >>>";
                }
                else if (PageStampMode == 2)
                {
                    return " <<< " + ID + " >>>";
                }
                else
                {
                    return " <<< " + ID + " / " + PageNo + " >>>";
                }
            }

        }

        internal static void LoadSharedSettings()
        {
            IniFile winIni = new IniFile(INI_FILE, ";");

            //----- Custom Page Stamp -----
            PageStampText = winIni.GetValue("OCR", "PageStampText", "");
            // Any non-empty stamp text switches GetPageStamp to the custom template.
            CustomStampFlag = PageStampText.Length > 0;

            //----- Advanced OCR Settings -----
            EnableAsyncProcessing       = Convert.ToBoolean(Convert.ToInt32(winIni.GetValue("OCR",  "EnableAsyncProcessing",        "0")));
            EnableAutoTextOutput        = Convert.ToBoolean(Convert.ToInt32(winIni.GetValue("OCR",  "EnableAutoTextOutput",         "1")));
            EnableWordLocationOutput    = Convert.ToBoolean(Convert.ToInt32(winIni.GetValue("OCR",  "EnableWordLocationOutput",     "1")));
        }

        internal static string GetCommonDataDir()
        {
            // The result is the machine-wide application data folder with LEXIS_DATA_DIR appended
            // as a relative subpath.
            string CommonDataDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            CommonDataDir = Path.Combine(CommonDataDir, LEXIS_DATA_DIR);
            return CommonDataDir;
        }

        #endregion Functions
    }
}
