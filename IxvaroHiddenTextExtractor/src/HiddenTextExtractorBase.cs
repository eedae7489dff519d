/*
 * Runs one extraction for a subclass. Each public entry point records the input path or buffer and
 * the output mode, calls the abstract reader, and finishes the output in a finally block. Readers
 * emit text through WriteLineToFile and WriteToFile, which feed either an in-memory builder or a
 * temporary UTF-8 file beside the target; the sink is created on first write and begins with a
 * start marker. File mode then appends an end marker and the target's existing contents to the
 * temporary file and moves it over the target, while string mode appends the end marker and
 * returns the text.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace IxvaroHiddenTextExtractor;


[ComVisible(false)]
public abstract class HiddenTextExtractorBase : ITextExtractor
{
    #region Member Variables

    protected string DocumentFile;
    protected byte[]? DocumentBuffer;
    private string _extractedTextFile;
    private StreamWriter? file;
    private string tempFile;
    
    
    /// <summary>
    /// Chooses the sink for the current run: true sends text to HiddentContent, false to the
    /// temporary file. Every public entry point sets it before the reader runs.
    /// </summary>
    private bool WriteContentToString;
    private StringBuilder? HiddentContent;
    private const string START_CONTENT = "<<< START HIDDEN CONTENT >>>";
    private const string END_CONTENT = "<<< END HIDDEN CONTENT >>>";

    #endregion

    #region Constructors and Deconstructors
    public HiddenTextExtractorBase()
    {
        DocumentFile = string.Empty;
        DocumentBuffer = null;
        _extractedTextFile = string.Empty;
        tempFile = string.Empty;
        file = null;
    }

    #endregion

    #region ITextExtractor Members

    /// <summary>
    /// Writes content plus a line break to whichever sink is active. The sink is opened on first
    /// use, so the start marker appears only when some text is produced.
    /// </summary>
    public void WriteLineToFile(string content)
    {
        if (WriteContentToString)
        {
            WriteLineToString(content, true);
            return;
        }

        if (file == null)
        {
            GenerateTempFile();
        }
        file!.WriteLine(content);
    }

    /// <summary>
    /// Same as WriteLineToFile but without a line break, so consecutive calls join on one line.
    /// </summary>
    protected void WriteToFile(string text)
    {
        if (WriteContentToString)
        {
            WriteLineToString(text, false);
            return;
        }

        if (file == null)
        {
            GenerateTempFile();
        }
        file!.Write(text);
    }

    protected void GenerateTempFile()
    {
        // The target text file has to exist already, because its contents are later appended after
        // the hidden text and it is then replaced.
        if (!File.Exists(_extractedTextFile))
        {
            throw new FileNotFoundException("Unable to locate the specified file.", _extractedTextFile);
        }
        // A fresh GUID name in the target's directory keeps the temporary file apart from the
        // target until the final move.
        tempFile = Path.GetDirectoryName(_extractedTextFile) + "\\" + Guid.NewGuid().ToString() + ".txt";
        // Opened for appending, with UTF-8 and a byte order mark.
        file = new StreamWriter(tempFile, true, new UTF8Encoding(true));
        file.WriteLine(START_CONTENT);
    }

    protected void InitTempString()
    {
        HiddentContent = new StringBuilder();
        HiddentContent.AppendLine(START_CONTENT);
    }

    private void WriteLineToString(string content, bool includeLineBreak)
    {
        if (HiddentContent == null)
        {
            InitTempString();
        }
        if (includeLineBreak)
        {
            HiddentContent!.AppendLine(content);
        }
        else
        {
            HiddentContent!.Append(content);
        }

    }

    /// <summary>
    /// Returns false and leaves the target untouched when no text was written, since no writer was
    /// opened. Otherwise the finished target reads: start marker, hidden text, end marker, then the
    /// target's original contents.
    /// </summary>
    protected bool GenerateExtractedTextFile()
    {
        FileStream? fs = null;
        StreamReader? sr = null;
        var retVal = false;

        if (file == null)
        {
            return false;
        }

        if (!File.Exists(_extractedTextFile))
        {
            throw new FileNotFoundException("Unable to locate the specified file.", _extractedTextFile);
        }

        try
        {

            fs = new FileStream(_extractedTextFile, FileMode.Open);
            sr = new StreamReader(fs);


            file.WriteLine(END_CONTENT);
            file.WriteLine(sr.ReadToEnd());


            retVal = true;
        }

        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
        finally
        {
            if (sr != null)
            {
                sr.Close();
            }
            if (fs != null)
            {
                fs.Close();
            }
            // Closing here flushes and releases the temporary file before it is moved. Clearing
            // the field makes the next extraction open a new one.
            file?.Close();
            file = null;
        }

        try
        {
            if (retVal)
            {
                // The original is deleted first because File.Move does not overwrite an existing
                // file.
                File.Delete(_extractedTextFile);
                File.Move(tempFile, _extractedTextFile);

            }
        }

        catch (Exception ex)
        {
            retVal = false;
            throw new Exception(ex.Message);
        }

        return retVal;
    }

    /// <summary>
    /// String-mode finish: returns false when nothing was written; otherwise it appends only the
    /// end marker, and no original text is merged.
    /// </summary>
    protected bool GenerateExtractedTextContent()
    {
        var retVal = false;

        if (HiddentContent == null)
        {
            return false;
        }
        try
        {
            HiddentContent!.AppendLine(END_CONTENT);
            retVal = true;
        }

        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }

        return retVal;
    }

    /// <summary>
    /// Finishing runs in finally, so text written before a reader failure is still merged into the
    /// target, and the reader's exception then propagates. An exception thrown while finishing
    /// replaces it.
    /// </summary>
    public bool ExtractHiddenText(string documentFile, string textFile)
    {
        // Check if the document file exists
        if (!File.Exists(documentFile))
        {
            throw new FileNotFoundException("Unable to locate the specified file.", documentFile);
        }
        var retVal = false;
        try
        {
            // Let us set everything for file based extraction
            WriteContentToString = false;
            DocumentFile = documentFile;
            _extractedTextFile = textFile;
            ReadHiddenText();
        }
        finally
        {
            retVal = GenerateExtractedTextFile();
        }

        return retVal;
    }

    /// <summary>
    /// Buffer counterpart of ExtractHiddenText. An empty buffer is rejected before any state
    /// changes.
    /// </summary>
    public bool ExtractHiddenTextFromBufferToFile(byte[] buffer, string textFile)
    {
        // Check if the buffer is not empty 
        if (buffer.Length == 0)
        {
            throw new Exception("Unable to read from the specified file.");
        }
        var retVal = false;
        try
        {
            // Let us set everything for file based extraction
            WriteContentToString = false;
            DocumentBuffer = buffer;
            _extractedTextFile = textFile;
            ReadHiddenTextFromStream();
        }
        finally
        {
            retVal = GenerateExtractedTextFile();
        }

        return retVal;
    }

    /// <summary>
    /// textContent is always assigned, and it is empty when nothing was found. The builder is
    /// cleared, so the next string extraction starts without old text.
    /// </summary>
    public bool ExtractHiddenTextFromFileToString(string documentFile, ref string textContent)
    {
        if (!File.Exists(documentFile))
        {
            throw new FileNotFoundException("Unable to locate the specified file.", documentFile);
        }
        var retVal = false;

        try
        {
            // Let us set everything for string based extraction
            WriteContentToString = true;
            DocumentFile = documentFile;
            _extractedTextFile = string.Empty;
            ReadHiddenText();
        }
        finally
        {
            retVal = GenerateExtractedTextContent();
            if (HiddentContent != null)
            {
                textContent = HiddentContent.ToString();
                HiddentContent = null;
            }
            else
            {
                textContent = string.Empty;
            }

        }

        return retVal;
    }

    public bool ExtractHiddenTextFromBufferToString(byte[] buffer, ref string textContent)
    {
        if (buffer.Length == 0)
        {
            throw new Exception("Unable to read from the specified file.");
        }
        var retVal = false;

        try
        {
            // Let us set everything for string based extraction
            WriteContentToString = true;
            DocumentBuffer = buffer;
            _extractedTextFile = string.Empty;
            ReadHiddenTextFromStream();
        }
        finally
        {
            retVal = GenerateExtractedTextContent();
            if (HiddentContent != null)
            {
                textContent = HiddentContent.ToString();
                HiddentContent = null;
            }
            else
            {
                textContent = string.Empty;
            }

        }

        return retVal;
    }

    #endregion

    #region public Functions
    public abstract void ReadHiddenText();
    public abstract void ReadHiddenTextFromStream();
    #endregion

}
