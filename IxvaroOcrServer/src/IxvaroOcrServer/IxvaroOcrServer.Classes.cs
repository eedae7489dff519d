/*
 * Keeps the words of a scanned document, with each word's bounding box, page by page, and lets a
 * caller load, search, highlight and save them. COcrDoc reads either a binary word file or a
 * tab-separated text list. The binary file has a 128-byte header and then one "<p->" … "<-p>"
 * record per page. For it, COcrDoc stores only each page's header and file offset and keeps the
 * BinaryReader open, so COcrPage.Load can read a page's word records when they are needed. CurPage
 * is the page whose words are loaded: PageIndex and LoadPage unload it before loading another, and
 * FindNextHit searches its words, moves on to neighbouring pages and turns a match into rectangles
 * in Hits. COcrDoc.SaveToFile and COcrPage.SaveToFile write the same record layout, and GetLength
 * supplies the byte count a reader uses to skip over a page.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;

namespace IxvaroOcrServer
{
    /// <summary>
    /// A name/value pair; both parts are kept as strings.
    /// </summary>
    public class Settings
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
    /// <summary>
    /// One language entry; Visible is held as a string, not a bool.
    /// </summary>
    public class Language
    {
        public string Name { get; set; }
        public string Visible { get; set; }
        public string Alias { get; set; }
        public int ID { get; set; }
    }





    internal class COcrDoc
    {
        /// <summary>
        /// Pages are keyed by their page number as a decimal string, such as "3", so lookups go by
        /// page number and not by position in the dictionary.
        /// </summary>
        private IDictionary<string, COcrPage> Pages;
        public COcrPage CurPage;
        /// <summary>
        /// The reader stays open over fs from OpenFile until Clear, because pages read their words
        /// through it lazily and SaveToFile re-reads every page through it.
        /// </summary>
        private BinaryReader bReader;
        private FileStream fs;
        /// <summary>
        /// Set only by the PageIndex setter and reset to 0 by Clear; FindNextHit compares it with 1
        /// and with m_PageCount to decide when to offer a wrap-around.
        /// </summary>
        private int m_PageIndex;
        private int m_PageCount;
        private string m_Filename = "";
        /// <summary>
        /// Target and TargetWords keep the last non-empty search, so FindNextHit() with an empty
        /// string repeats that search.
        /// </summary>
        private string Target = "";
        private int TargetWords;
        private string m_ErrMsg = "";
        private OrderedDictionary m_colHits;
        private int m_ErrNum;

        public string LastError
        {
            get
            {
                // Formats as "message (number)", using the text and number saved by OpenFile's
                // catch.
                return m_ErrMsg + " (" + Conversions.ToString(m_ErrNum) + ")";
            }
        }

        public string Filename
        {
            get
            {
                return m_Filename;
            }
        }

        public int PageNo
        {
            get
            {
                return CurPage.PageNo;
            }
        }
        /// <summary>
        /// Unloads the current page, then looks up value as a page number key and loads that page.
        /// A missing key throws after the old page is already unloaded. FindNextHit passes 1,
        /// m_PageCount and neighbours, so page numbers are expected to run from 1 to PageCount.
        /// </summary>
        private int PageIndex
        {
            set
            {
                if (CurPage is object)
                {
                    CurPage.Unload();
                }

                CurPage = Pages[Conversions.ToString(value)];
                CurPage.Load(bReader);
                m_PageIndex = value;
            }
        }

        public int PageCount
        {
            get
            {
                return m_PageCount;
            }
        }

        public OrderedDictionary Hits
        {
            get
            {
                return m_colHits;
            }
        }

        /// <summary>
        /// Adds one word from a text-list row to CurPage, opening a new page whenever the row's
        /// page number differs from the current one.
        /// </summary>
        private void AddWord(string sWord, short PageNo, int Position, short nLeft, short nTop, short nWidth, short nHeight)
        {
            var newWord = new COcrWord();
            // A new page is created on every change of number, so rows for page 2, then 3, then 2
            // again make Pages.Add("2") throw, and LoadWordList rethrows that.
            if (Conversions.ToInteger(PageNo) != CurPage.PageNo){
                CurPage = new COcrPage();
                CurPage.PageNo = PageNo;
                Pages.Add(PageNo.ToString(), CurPage);
            }
            newWord.Confidence = 1;
            newWord.Left = nLeft;
            newWord.Top = nTop;
            // Right and Bottom are edges built from width and height: left 10 with width 40 gives
            // Right 50. The short cast wraps sums above 32767.
            newWord.Right = (short)(nLeft + nWidth);
            newWord.Bottom = (short)(nTop + nHeight);
            newWord.Text = sWord;
            CurPage.Words.Add(newWord);
            CurPage.WordCount = CurPage.Words.Count;
        }

        public object LoadWordList(string sFile)
        {
            int OutFile = 0;
            string Row;
            string[] TempArray = null;
            short PageNum = 0;
            int Position = 0;
            int lStart;
            int lCount = 0;
            try
            {
                // Page 1 is created first, so words after a ";PAGE=1" line join it. PageNum starts
                // at 0, so rows before any ";PAGE=" line go to a new page "0" and leave page 1
                // empty.
                Clear();
                Pages = new Dictionary<string, COcrPage>();
                CurPage = new COcrPage();
                CurPage.PageNo = 1;
                Pages.Add(CurPage.PageNo.ToString(), CurPage);
                OutFile = FileSystem.FreeFile();
                FileSystem.FileOpen(OutFile, sFile, OpenMode.Input, OpenAccess.Default, OpenShare.Shared);
                lStart = Environment.TickCount;
                while (!FileSystem.EOF(OutFile))
                {
                    Row = FileSystem.LineInput(OutFile);
                    // A line holding only a form feed separates pages; it is dropped by reading
                    // the next line in its place.
                    if (Row == "\f")
                    {
                        Row = FileSystem.LineInput(OutFile);
                    }

                    // InStr returns 1 only when the row begins with the marker; Mid from position
                    // 7 takes what follows the six-character ";PAGE=", so ";PAGE=12" gives 12.
                    if (Strings.InStr(Row, ";PAGE=") == 1)
                    {
                        PageNum = Convert.ToInt16(Strings.Mid(Row, 7));
                        Position = 0;
                    }
                    else
                    {
                        lCount += 1;
                        Position += 1;
                        // Each word row must have text, left, top, width and height separated by
                        // tabs. A shorter row or a non-numeric field throws, and the catch below
                        // closes the file and rethrows.
                        TempArray = Strings.Split(Row, "\t");
                        AddWord(TempArray[0], PageNum, Position, Convert.ToInt16(TempArray[1]), Convert.ToInt16(TempArray[2]), Convert.ToInt16(TempArray[3]), Convert.ToInt16(TempArray[4]));
                    }
                }

                // The count includes page 1 even when it stayed empty.
                m_PageCount = Pages.Count;
                FileSystem.FileClose(OutFile);
                return null;
            }
            catch (Exception ex)
            {
                FileSystem.FileClose(OutFile);
                // Rethrows as "number, , message", the same shape OpenFile uses for its own
                // errors.
                throw new Exception(Conversions.ToString(Information.Err().Number) + ", , " + ex.Message);
            }
        }

        /// <summary>
        /// Counts occurrences of sChar using 1-based InStr. For "big red dog" with " ", it finds 4,
        /// then 8 searching from 5, then 0 searching from 9. That makes lCount 3, and the final
        /// miss is taken off to return 2.
        /// </summary>
        private int CountChar(ref string sText, ref string sChar)
        {
            int lPos = default;
            int lCount = 0;
            do
            {
                lPos += 1;
                lPos = Strings.InStr(lPos, sText, sChar, CompareMethod.Binary);
                lCount += 1;
            }
            while (lPos != 0);
            return lCount - 1;
        }

        /// <summary>
        /// Turns the matched phrase, which starts at CurPage.WordIndex and spans TargetWords words,
        /// into one rectangle per text line in m_colHits.
        /// </summary>
        private void SetHighlightInfo()
        {
            COcrWord tempWord = null;
            // Keys are new GUIDs, so only insertion order carries meaning; callers read the
            // rectangles in that order.
            m_colHits = new OrderedDictionary(StringComparer.OrdinalIgnoreCase);
            CRect tempRect = CurPage.GetWord().GetRect();
            m_colHits.Add(Guid.NewGuid().ToString(), tempRect);
            // Covers the remaining TargetWords - 1 words after the first word of the match.
            for (int i = CurPage.WordIndex + 1, loopTo = CurPage.WordIndex + TargetWords - 1; i <= loopTo; i++)
            {
                tempWord = CurPage.GetWord(ref i);
                // A word more than 10 units above or below the current rectangle's top, or left of
                // its left edge, starts a new rectangle. With tops of 100, 104 and 130, the first
                // two words merge and the third opens a second rectangle.
                if (Math.Abs(tempWord.Top - tempRect.Top) > 10 || tempWord.Left < tempRect.Left)
                {
                    tempRect = tempWord.GetRect();
                    m_colHits.Add(Guid.NewGuid().ToString(),  tempRect);
                }
                else
                {
                    // Extending takes the latest word's right and bottom edges, not the largest
                    // seen so far.
                    tempRect.Right = tempWord.Right;
                    tempRect.Bottom = tempWord.Bottom;
                }
            }
        }

        //param sWord  The target we are looking for.
        //param SearchForward This is the direction to search in, a boolean value, True is forward, False is backwards.
        public bool FindNextHit(ref string sWord, bool SearchForward)
        {
            int Top;
            int Start;
            int Incr;
            int I;
            // An empty sWord keeps the previous Target and TargetWords; a phrase of three words
            // separated by single spaces gives TargetWords 3.
            if (Strings.Len(sWord) != 0) {
                Target = sWord;
                string Tmp = " ";
                TargetWords = CountChar(ref sWord, ref Tmp) + 1;
            }

            // The loop ends only on a hit or when the user declines to wrap; if the target is
            // nowhere and the user keeps answering Yes, it keeps cycling through the pages.
            while (true) {
                // Check all the pages
                if (SearchForward)
                {
                    // Word indices are 1-based, and the search starts next to the current word, so
                    // repeating a call finds the following occurrence and not the same one.
                    Start = CurPage.WordIndex + 1;
                    Top = CurPage.WordCount;
                    Incr = 1;
                }
                else
                {
                    Start = CurPage.WordIndex - 1;
                    Top = 1;
                    Incr = -1;
                }

                for (I = Start; Incr < 0 ? I >= Top : I <= Top; I += Incr)
                {
                    // Contains is a case-sensitive ordinal substring test on the joined phrase, so
                    // the target "red do" matches the phrase "red dog", and a target inside a
                    // longer word also matches.
                    if (CurPage.GetPhrase(I, TargetWords).Contains(Target))
                    {
                        CurPage.WordIndex = I;
                        SetHighlightInfo();
                        return true;
                    }
                }

                // Check if we're out of pages
                if (m_PageIndex == m_PageCount & SearchForward)
                {
                    if (MessageBox.Show("You have searched down to the end of the document. Would you" + '\r' + "like to continue the search from the beginning of the document?", "Find", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) == DialogResult.No)
                    {
                        return false;
                    }

                    PageIndex = 1;
                }
                else if (m_PageIndex == 1 && !SearchForward)
                {
                    if (MessageBox.Show("You have searched up to the front of the document. Would you" + '\r' + "like to continue the search from the end of the document?", "Find", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) == DialogResult.No)
                    {
                        return false;
                    }

                    PageIndex = m_PageCount;
                }
                else
                {
                    // Moving to a neighbouring page reloads it, which resets WordIndex to 0, so a
                    // forward search then starts at word 1.
                    PageIndex = m_PageIndex + (SearchForward ? 1 : -1);
                }

                if (!SearchForward)
                {
                    // Setting WordIndex one past the end makes the next pass start at the last
                    // word, WordCount.
                    CurPage.WordIndex = CurPage.WordCount + 1;
                }
            }
        }

        public bool FindNextHit(ref string sWord)
        {
            // Searches forward using sWord.
            return FindNextHit(ref sWord, true);
        }

        public bool FindNextHit()
        {
            // Repeats the previous search forward, because an empty string keeps Target unchanged.
            string tempString = "";
            return FindNextHit(ref tempString, true);
        }

        /// <summary>
        /// Makes page nPage current and returns true only if it has words. Any failure, such as an
        /// unknown page number, is swallowed and returns false. In that case CurPage still refers
        /// to the previous page, which has already been unloaded. m_PageIndex is not changed here.
        /// </summary>
        public bool LoadPage(int nPage)
        {
            bool LoadPageRet = default;
            try
            {
                if (CurPage is object)
                {
                    CurPage.Unload();
                }

                CurPage = Pages[Conversions.ToString(nPage)];
                CurPage.Load(bReader);
                LoadPageRet = CurPage.WordCount != 0;
            }
            catch
            {
            }

            return LoadPageRet;
        }

        /// <summary>
        /// Loads and unloads every page in turn and collects their words under GUID keys. It then
        /// drops the collection and returns null, so the net effect is that each page, CurPage
        /// included, is left unloaded.
        /// </summary>
        public object LoadAllWords()
        {
            int lCount = 0;
            var colWords = new OrderedDictionary(StringComparer.OrdinalIgnoreCase);
            int lStart;
            int i = 0;
            lStart = Environment.TickCount;
            foreach (COcrPage tempPage in Pages.Values) {
                tempPage.Load(bReader);
                foreach (COcrWord tempWord in tempPage.Words) {
                    i += 1;
                    colWords.Add(Guid.NewGuid().ToString(), tempWord);
                }

                lCount += tempPage.Words.Count;
                tempPage.Unload();
            }
            lStart = Environment.TickCount;
            colWords = null;
            return null;
        }

        //param sFile The file to load
        public bool OpenFile(string sFile)
        {
            int lLength;
            short nTemp;
            int lPages = 0;
            // The 128-byte header is decoded as UTF-8 only to test its leading "%ocr" tag.
            Encoding dos = ASCIIEncoding.UTF8;
            try
            {
                int lStart = Environment.TickCount;
                Clear();
                // The file is opened with no sharing and stays locked until Clear, because pages
                // read their words from it later.
                fs = new FileStream(sFile, FileMode.Open, FileAccess.Read, FileShare.None);
                bReader = new BinaryReader(fs, Encoding.UTF8);
                string sHeader = dos.GetString(bReader.ReadBytes(128));
                if (sHeader.StartsWith("%ocr") == false)
                {// 0 to 5 = "%ocr-"
                    throw new Exception("-1, , Invalid ocr word file");
                }
                Pages = new Dictionary<string, COcrPage>();
                do {
                    // Each page record starts with "<p->" and then holds Int16 page number, Int16
                    // confidence, Int16 word count and an Int32 byte length of its word data.
                    if (new string(bReader.ReadChars(4)) == "<p->") {
                        var tempPage = new COcrPage();
                        nTemp = bReader.ReadInt16();
                        tempPage.PageNo= nTemp;
                        nTemp = bReader.ReadInt16();
                        tempPage.Confidence=nTemp;
                        nTemp = bReader.ReadInt16();
                        tempPage.WordCount =nTemp;
                        lPages += nTemp;
                        lLength = bReader.ReadInt32();
                        // Address is where this page's word records begin, so Load can seek
                        // straight to them.
                        tempPage.Address = Convert.ToInt32(fs.Position);
                        try {
                            // If a page number repeats, the later record replaces the earlier one.
                            Pages.Add(tempPage.PageNo.ToString(), tempPage);
                        }
                        catch
                        {
                            Pages.Remove(tempPage.PageNo.ToString());
                            Pages.Add(tempPage.PageNo.ToString(), tempPage);
                        }
                        // FS.Seek always starts at 0.. not from the current FS.Position. This can easily screw you over.
                        fs.Seek(fs.Position + lLength + 4, SeekOrigin.Begin);
                        // +4 to skip: "<-p>"
                    }
                    else
                    {
                        throw new Exception("-2, Invalid record header detected, ");
                    }
                }
                while (fs.Position < fs.Length);
                // PageCount counts distinct page numbers, not records.
                m_PageCount = Pages.Count;
                m_Filename = sFile;
                return true;
            }
            catch (Exception ex)
            {
                m_ErrNum = Information.Err().Number;
                m_ErrMsg = ex.Message;
                Clear();
            }
            return false;
        }

        /// <summary>
        /// Writes every page into a new binary word file in the same layout OpenFile reads, then
        /// restores the current page and word. It shows a message box and returns false on failure.
        /// </summary>
        public bool SaveToFile(string OutFile)
        {
            BinaryWriter OutWriter = null;
            FileStream OutstrmWriter = null;
            bool SaveToFileRet = default;
            string Temp = "";
            int CurIndex;
            try {
                CurIndex = CurPage is object ? CurPage.WordIndex : 0;
                // Deleting the old file first means the OpenOrCreate below starts from an empty
                // file.
                if (Extentions.ExtendedFile.Exists(OutFile))
                {
                    Extentions.ExtendedFile.Delete(OutFile, true);
                }
                int lStart = Environment.TickCount;
                OutstrmWriter = new FileStream(OutFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                OutWriter = new BinaryWriter(OutstrmWriter, Encoding.UTF8);
                OutWriter.Seek(0, SeekOrigin.Begin);
                // The header is the eight-character tag, the Int32 page count and 116 NULs, 8 + 4
                // + 116 = 128 bytes when the tag stays single-byte, which matches the 128 bytes
                // OpenFile skips.
                OutWriter.Write(Extentions.Unicode.EncodeUTF8("%ocr-1.0").ToCharArray());
                OutWriter.Write(m_PageCount);
                Temp = new string('\0', 116);
                OutWriter.Write(Temp.ToCharArray());
                foreach (COcrPage tempPage in Pages.Values) {
                    // Words are re-read through bReader, so the source file must still be open
                    // from OpenFile.
                    tempPage.Load(bReader);
                    OutWriter.Seek(Conversions.ToInteger(OutstrmWriter.Length), SeekOrigin.Begin);
                    OutWriter.Write("<p->".ToCharArray());
                    OutWriter.Write(tempPage.PageNo);
                    OutWriter.Write(tempPage.Confidence);
                    OutWriter.Write(Convert.ToInt16(tempPage.Words.Count));
                    // GetLength runs before the words are written and may re-encode their text, so
                    // the words written below carry the re-encoded text it measured.
                    OutWriter.Write(tempPage.GetLength());
                    foreach (COcrWord tempWord in tempPage.Words)
                    {
                        OutWriter.Write(tempWord.Confidence);
                        OutWriter.Write(tempWord.Left);
                        OutWriter.Write(tempWord.Top);
                        OutWriter.Write(tempWord.Right);
                        OutWriter.Write(tempWord.Bottom);
                        // Text with characters above 255 is written as UTF-8 with its UTF-8 byte
                        // count. Text whose characters are all 255 or below is written one byte
                        // per character.
                        if (Extentions.Unicode.IsUnicodeStr(tempWord.Text)) {
                            if (tempWord.Text.Any(c => c > 255)) {
                                OutWriter.Write(Convert.ToInt16(Encoding.UTF8.GetByteCount(tempWord.Text)));
                                OutWriter.Write(tempWord.Text.ToCharArray());
                            }
                            else{
                                OutWriter.Write((short)tempWord.Text.Length);
                                // For characters 255 and below, each UTF-16LE pair is the
                                // character's byte followed by 0. Dropping the zeros leaves one
                                // byte each: "é" (U+00E9) becomes E9 00 and then E9, so the count
                                // matches Text.Length.
                                OutWriter.Write(Encoding.Unicode.GetBytes(tempWord.Text).Where(c => c!=0).ToArray());
                            }
                        }
                        else{
                            OutWriter.Write(Convert.ToInt16(Encoding.UTF8.GetByteCount(tempWord.Text)));
                            OutWriter.Write(tempWord.Text.ToCharArray());
                        }
                    }

                    OutWriter.Write("<-p>".ToCharArray());
                    tempPage.Unload();
                }

                // Saving loaded and unloaded every page, CurPage included, so the current page is
                // reloaded through PageIndex and its WordIndex is put back.
                if (CurPage is object)
                {
                    PageIndex = m_PageIndex;
                    CurPage.WordIndex = CurIndex;
                }
                SaveToFileRet = true;
            }
            catch {
                MessageBox.Show("Error occurred saving word list:" + '\r' + "<Error> = " + Information.Err().Description + "(" + Conversions.ToString(Information.Err().Number) + ")", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return false;
            }
            finally
            {
                // Closing the writer also closes its stream; the stream's own Close then has
                // nothing left to do.
                OutWriter?.Close();
                OutstrmWriter?.Close();
            }

            return SaveToFileRet;
        }

        /// <summary>
        /// Resets the document to empty and closes the file; it runs before every load and after a
        /// failed OpenFile.
        /// </summary>
        public void Clear()
        {
            m_Filename = "";
            m_PageIndex = 0;
            m_PageCount = 0;
            if (fs is object){
                fs.Close();
            }
            if (bReader is object)
            {
                bReader.Close();
            }

            Pages = null;
            CurPage = null;
        }

        ~COcrDoc()
        {
            Clear();
        }
    }

    internal class COcrPage
    {
        /// <summary>
        /// Byte offset of the page's first word record in the binary file. 0 means there are no
        /// stored words to read, as for pages built from a text list.
        /// </summary>
        public int Address;
        public short Confidence;
        public short PageNo;
        private List<COcrWord> _Words;
        /// <summary>
        /// 1-based index of the current word; 0 means no word has been selected.
        /// </summary>
        public int WordIndex;
        /// <summary>
        /// Code page 1252 is the fallback decoding in Load and the single-byte encoding in this
        /// class's SaveToFile.
        /// </summary>
        private Encoding code = ASCIIEncoding.GetEncoding(1252);
        /// <summary>
        /// The word count read from the page header. Load reads exactly this many records, and it
        /// is tracked separately from Words.Count.
        /// </summary>
        public int WordCount;

        public List<COcrWord> Words
        {
            get
            {
                // Words is created on first access, so after Unload sets it to null, readers get
                // an empty list rather than null.
                if (_Words is null){
                    _Words = new List<COcrWord>();
                }
                return _Words;
            }
            set
            {
                _Words = value;
            }
        }

        /// <summary>
        /// Returns the byte length of the page's word data: 12 bytes for the six Int16 fields of
        /// each word plus its text bytes, so "dog" stored as single bytes adds 15.
        /// </summary>
        public int GetLength() {
            int totalLength = default;
            int lLength;
            foreach (COcrWord tempWord in Words) {
                lLength = 0;
                if (Persistence.Global.gbToUTF8) {
                    if (Extentions.Unicode.IsUnicodeStr(tempWord.Text)) {
                        if (tempWord.Text.Any(c => c > 255)) {
                            // When gbToUTF8 is set, text with characters above 255 is replaced by
                            // its EncodeUTF8 form; this changes the word itself, not just the
                            // count.
                            tempWord.Text = Extentions.Unicode.EncodeUTF8(tempWord.Text);
                            lLength = Encoding.UTF8.GetByteCount(tempWord.Text);
                        }

                        else{
                            lLength = tempWord.Text.Length;
                        }
                    }
                }

                if (lLength == 0)
                {
                    lLength = tempWord.Text.Length;
                }

                totalLength += 12 + lLength;
            }
            return totalLength;
        }

        /// <summary>
        /// Joins NumWords words starting at the 1-based StartIndex. For the words big, red and dog,
        /// GetPhrase(2, 2) gives "red dog". GetPhrase(3, 2) gives "dog", because the out-of-range
        /// index is caught and ends the phrase.
        /// </summary>
        public string GetPhrase(int StartIndex, int NumWords) {
            var lTemp = new StringBuilder();
            try {
                for (int i = StartIndex, loopTo = StartIndex + NumWords - 1; i <= loopTo; i++)
                    lTemp.Append(" " + Words[i - 1].Text);
            }

            catch
            {
            }
            // We have fallen off the edge of the list
            return lTemp.ToString().TrimStart();

        }

        //param Index Get a specific word in the list of words.
        public COcrWord GetWord(ref int Index)
        {
            // An Index of 0 means the current word, or the first word when none is current, and
            // the chosen index is written back to the caller.
            if (Index == 0)
            {
                if (WordIndex != 0)
                {
                    Index = WordIndex;
                }
                else
                {
                    Index = 1;
                }
            }
            return Words[Index - 1];
        }

        public COcrWord GetWord()
        {
            int tempInt = 0;
            return GetWord(ref tempInt);
        }

        /// <summary>
        /// Drops the words and the current-word position but keeps WordCount and Address, so Load
        /// can read the page again.
        /// </summary>
        public void Unload()
        {
            Words = null;
            WordIndex = 0;
        }

         //param br Binary reader that says how too read the interface.
        public object Load(BinaryReader br) {
            COcrWord tempWord = null;
            short nTemp;
            string str = "";
            Words = new List<COcrWord>();
            WordIndex = 0;
            if (WordCount == 0)
            {
                return null;
            }

            if (Address == 0)
            {
                return null;
            }

            br.BaseStream.Seek(Address, SeekOrigin.Begin);
            // The loop stops only when Words.Count reaches WordCount, so the header count must
            // match the records actually stored.
            do {
                tempWord = new COcrWord();
                nTemp = br.ReadInt16();
                tempWord.Confidence = nTemp;
                nTemp = br.ReadInt16();
                tempWord.Left = nTemp;
                nTemp = br.ReadInt16();
                tempWord.Top = nTemp;
                nTemp = br.ReadInt16();
                tempWord.Right = nTemp;
                nTemp = br.ReadInt16();
                tempWord.Bottom = nTemp;
                nTemp = br.ReadInt16();
                str = new string(' ', nTemp);
                str = Encoding.UTF8.GetString(br.ReadBytes(nTemp));
                // If the UTF-8 decoding does not re-encode to the same number of bytes, the text
                // is re-read as code page 1252. A lone E9 byte decodes to U+FFFD, which is 3 UTF-8
                // bytes, not 1, so it is re-read as "é".
                if (Extentions.Unicode.IsUnicodeStr(str)){
                    if (Encoding.UTF8.GetByteCount(str) != nTemp){
                        br.BaseStream.Seek(br.BaseStream.Position - nTemp, SeekOrigin.Begin);
                        str = code.GetString(br.ReadBytes(nTemp));
                    }

                }

                tempWord.Text = str;
                Words.Add(tempWord);
            } while (Words.Count != WordCount);
            return null;
              
        }

        /// <summary>
        /// Serialises the words as text|left|top|width|height entries joined by "^". A word "a,b"
        /// at 10,20 with right edge 50 and bottom edge 35 gives "a b|10|20|40|15".
        /// </summary>
        public string GetGARSAVIKWordList()
        {
            int lCount = 0;
            string lTemp="";
            if (Words.Count == 0)
            {
                return "";
            }
            var lWords = new string[Words.Count];

            foreach (COcrWord tempWord in Words) {
                // "^", "|" and "," in the text become spaces so they cannot be mistaken for
                // separators.
                lTemp = tempWord.Text.Replace("^", " ");
                lTemp = lTemp.Replace("|", " ");
                lTemp = lTemp.Replace(",", " ");
                lWords[lCount] = lTemp + "|" + tempWord.Left + "|" + tempWord.Top + "|" + Conversions.ToString(tempWord.Right - tempWord.Left) + "|" + Conversions.ToString(tempWord.Bottom - tempWord.Top);
                lCount += 1;
            }

            return string.Join("^", lWords);
        }

        /// <summary>
        /// Only iterates Words; it changes nothing and returns null.
        /// </summary>
        public object List()
        {
            int i = 0;
            foreach (COcrWord tempWord in Words) {
                i += 1;
            }
            return null;
        }

        /// <summary>
        /// Writes this page as one record appended to OutFile and rewrites the file's header. It
        /// rethrows any failure in the "number, , message" form.
        /// </summary>
        public bool SaveToFile(string OutFile){
            BinaryWriter OutWriter = null;
            FileStream OutStream = null;
            bool SaveToFileRet = default;
            string Temp = "";
            try
            {
                // The file is opened without truncation: the header is rewritten in place and this
                // record is appended after the pages saved before, so one file collects every page.
                OutStream = new FileStream(OutFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                OutWriter = new BinaryWriter(OutStream, Encoding.UTF8);
                OutWriter.Seek(0, SeekOrigin.Begin);
                OutWriter.Write(Extentions.Unicode.EncodeUTF8("%ocr-1.0").ToCharArray());
                // This header stores the Int16 page number where the document writes an Int32 page
                // count, so the padding is 118 bytes to keep it 8 + 2 + 118 = 128 bytes.
                OutWriter.Write(PageNo);

                Temp = new string('\0', 118);
                OutWriter.Write(Temp.ToCharArray());
                OutWriter.Seek(Conversions.ToInteger(OutStream.Length), SeekOrigin.Begin);
                OutWriter.Write("<p->".ToCharArray());
                OutWriter.Write(PageNo);
                OutWriter.Write(Confidence);
                OutWriter.Write(Convert.ToInt16(Words.Count));
                OutWriter.Write(GetLength());
                foreach (COcrWord tempWord in Words)
                {
                    OutWriter.Write(tempWord.Confidence);
                    OutWriter.Write(tempWord.Left);
                    OutWriter.Write(tempWord.Top);
                    OutWriter.Write(tempWord.Right);
                    OutWriter.Write(tempWord.Bottom);
                    if (Extentions.Unicode.IsUnicodeStr(tempWord.Text)) {
                        if (tempWord.Text.Any(c => c > 255)) {
                            OutWriter.Write(Convert.ToInt16(Encoding.UTF8.GetByteCount(tempWord.Text)));
                            OutWriter.Write(tempWord.Text.ToCharArray());
                        }
                        else{
                            OutWriter.Write((short)tempWord.Text.Length);
                            OutWriter.Write(code.GetBytes(tempWord.Text));
                        }
                    }
                    else{
                        // Text without Unicode content is written as code page 1252 bytes, one per
                        // character, matching Length.
                        OutWriter.Write((short)tempWord.Text.Length);
                        OutWriter.Write(code.GetBytes(tempWord.Text));
                    }
                }
                OutWriter.Write("<-p>".ToCharArray());
                SaveToFileRet = true;
            }
            catch (Exception ex)
            {
                SaveToFileRet = false;

                throw new Exception(Conversions.ToString(Information.Err().Number) + ", , " + ex.Message);
            }
            finally
            {
                OutWriter?.Close();
                OutStream?.Close();
            }

            return SaveToFileRet;

        }

    }


    /// <summary>
    /// One recognised word; Left, Top, Right and Bottom are edge coordinates, and words loaded from
    /// a text list get Confidence 1.
    /// </summary>
    internal class COcrWord
    {
        public short Confidence;
        public short Left;
        public short Top;
        public short Right;
        public short Bottom;
        public string Text = "";

        /// <summary>
        /// Returns a new CRect, so SetHighlightInfo can widen it without moving the word.
        /// </summary>
        public CRect GetRect()
        {
            return new CRect
            {
                Left = Left,
                Top = Top,
                Right = Right,
                Bottom = Bottom
            };
        }
    }

    /// <summary>
    /// A string-keyed collection exposed to COM with a dual interface; enumerating it yields the
    /// stored objects.
    /// </summary>
    [ComVisible(true)]
    [Guid("40839213-20DD-4A77-BD41-4913C03BB960")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class COMCollection : IEnumerable
    {
        public Dictionary<string,object> Items;
        public COMCollection()
        {
            Clear();
        }

        /// <summary>
        /// An empty key becomes Count + 1 as text. After adding "1" and "2" and removing "1", the
        /// next automatic key is "2", and Dictionary.Add throws because that key already exists.
        /// </summary>
        public void Add(object item,string key = "")
        {
            if (key == "")
            {
                key = Convert.ToString(Items.Count + 1);
            }
            Items.Add(key, item);
        }

        /// <summary>
        /// Returns false when the key is absent.
        /// </summary>
        public bool Remove(string key)
        {
         return   Items.Remove(key);
           
        }

        public bool Exists(string key)
        {
          return  Items.ContainsKey(key);
        }

        /// <summary>
        /// Replaces the dictionary rather than emptying it; the constructor relies on this to
        /// create Items.
        /// </summary>
        public void Clear()
        {
            Items = new Dictionary<string, object>();
        }

        public int Count()
        {
            return Items.Count;
        }

        /// <summary>
        /// Yields values only, not keys.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
          return Items.Values.GetEnumerator();
        }

        public object Item(string key)
        {
            // An unknown key throws KeyNotFoundException.
            return Items[key];
        }
    }
     /// <summary>
     /// A rectangle in integer coordinates; Right and Bottom are edges, not width and height.
     /// </summary>
     internal class  CRect {
		public int Left;
		public int Top;
		public int Right;
		public int Bottom;
	}
}
