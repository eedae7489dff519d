using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Aspose.Cells;
using Aspose.Cells.Drawing;
using Encoding = System.Text.Encoding;

namespace IxvaroHiddenTextExtractor;

/// <summary>
/// Scans every worksheet of a workbook and buffers what it finds per sheet, flushing to the base
/// writer.
/// </summary>
internal class Excel : HiddenTextExtractorBase
{
    #region Static Members
    private string sheetName = string.Empty;
    private const string CUSTOMFORMAT = ";;;";

    /// <summary>
    /// The licence is applied once per type, before any workbook is opened.
    /// </summary>
    static Excel()
    {
        var license = new License();
        license.SetLicense("Aspose.Total.NET.lic");
    }
    #endregion

    #region Constructors and Deconstructors

    internal Excel()
    {

    }

    #endregion

    #region Overridden Functions

    public override void ReadHiddenText()
    {
        // check if you can open document file or not    
        if (!File.Exists(DocumentFile))
        {
            throw new FileNotFoundException("Unable to locate the specified file.", DocumentFile);
        }


        // Open the document file.
        using var fs = File.OpenRead(DocumentFile);
        // Both entry points share one loader, so file and buffer input are scanned the same way.
        ReadHiddenTextFromMemoryStream(fs);
        _fileStream?.Close();
    }

    public override void ReadHiddenTextFromStream()
    {
        // check if document buffer exists    
        if (DocumentBuffer!.Length == 0)
        {
            throw new Exception("Unable to read from the specified file.");
        }

        using var ms = new MemoryStream(DocumentBuffer);
        ReadHiddenTextFromMemoryStream(ms);
        _fileStream?.Close();
    }
    #endregion

    #region private Functions

    /// <summary>
    /// Loading runs on a worker task under a 60 second limit; on expiry the interrupt monitor stops
    /// the load and the workbook is dropped.
    /// </summary>
    private void ReadHiddenTextFromMemoryStream(Stream ms)
    {
        // Store the stream in class level variable 
        _fileStream = ms;
        InterruptMonitor interruptMonitor;

        try
        {
            const int timeout = 60;
            var timeoutSpan = TimeSpan.FromSeconds(timeout);
            using var cts = new CancellationTokenSource(timeoutSpan);
            interruptMonitor = new InterruptMonitor();
            try
            {
                // Start the operation in a task
                var loadTask = Task.Run(() => { OpenWorkbook(interruptMonitor); }, cts.Token);

                // Wait for either the task to complete or the timeout to elapse
                if (!loadTask.Wait(timeoutSpan))
                {
                    interruptMonitor.Interrupt();
                    _workBook?.Dispose();
                    _workBook = null;
                    throw new TimeoutException("Timeout occurred identifying hidden text.");
                }

                // Check if the task completed successfully without cancellation
                if (loadTask.IsFaulted && loadTask.Exception != null)
                {
                    // Unwrap specific aggregated exceptions
                    throw loadTask.Exception.InnerException ?? loadTask.Exception;
                }
            }
            catch (OperationCanceledException ex)
            {
                throw new Exception("Operation timed out while loading the document.", ex);
            }
        }
        catch (Exception ex)
        {
            // Every load failure, timeout included, reaches the caller wrapped with this message
            // prefix.
            throw new Exception("Error occurred while loading the document. \n<Error>: " + ex.Message, ex);
        }

        // Check if the loadinstance null or not

        if (_workBook == null)
        {
            return;
        }
        

        try
        {
            // Extract hidden text from worksheets
            foreach (Worksheet workSheet in _workBook.Worksheets)
            {
                ExtractHiddenCells(workSheet);
            }
        }
        catch (Exception ex)
        {
            throw new Exception("Unable to extract hidden text from the source document. Error: " + ex.Message, ex);
        }
        finally
        {
            _workBook?.Dispose();
            _workBook = null;
        }
    }

    /// <summary>
    /// Loads the workbook from the stored stream.
    /// </summary>
    /// <param name="interruptMonitor">Monitor used to interrupt loading.</param>
    private void OpenWorkbook(InterruptMonitor interruptMonitor)
    {
        // Formulas are not parsed on open; only stored cell values are reported.
        var opts = new LoadOptions
                   {
                       MemorySetting = MemorySetting.MemoryPreference,
                       ParsingFormulaOnOpen = false,
                       InterruptMonitor = interruptMonitor
                   };
        _workBook = new(_fileStream, opts);
    }

    /// <summary>
    /// Per-sheet scan. State is reset here, so the sheet name header appears once per sheet and
    /// only if something hidden is found.
    /// </summary>
    private void ExtractHiddenCells(Worksheet workSheet)
    {
        var Cells = workSheet.Cells;
        Style? cellStyle = null;
        var noContentFoundInAnyRow = false;
        var hiddenSheetAndContent = false;
        hiddenContent = new();
        sheetNameAdded = false;
        sheetName = workSheet.Name;

        // Check if the Worksheet itself is Hidden and Process Accordingly
        if (!workSheet.IsVisible)
        {
            // A hidden or very hidden sheet switches to reporting every non-empty cell and every
            // shape text.
            if (workSheet.VisibilityType == VisibilityType.Hidden || workSheet.VisibilityType == VisibilityType.VeryHidden)
            {
                // Extract all cell content variable is set to true
                hiddenSheetAndContent = true;
            }
        }

        // Step 3: Look for Textbox on Worksheet. 
        // Condition 2:  Hidden Worksheet or Very Hidden Worksheet (extract all cells content + extract all shapes content)
        if (workSheet.Shapes.Count > 0)
        {
            foreach (Shape sp in workSheet.Shapes)
            {
                if (hiddenSheetAndContent)
                {
                    if (!string.IsNullOrEmpty(sp.Text))
                    {
                        WriteContentIntoFile(sp.Text);
                        hiddenContent.AppendLine(""); //Cell -line-Break
                    }
                }
                else if (sp is GroupShape)
                {
                    ExtractGroupShape(sp, sp.IsHidden);
                }
                else
                {
                    ExtractTextFromShape(sp, sp.IsHidden);
                }
            }
        }

        // Check for hidden columns format
        // The use of a HashSet is recommended.

        HashSet<int>? hiddenColumns = null;
        // Column hiding is irrelevant when the whole sheet is already reported, so the set is
        // built only otherwise.
        if (!hiddenSheetAndContent)
        {
            hiddenColumns = new();
            foreach (Column column in Cells.Columns)
            {
                if (column.IsHidden)
                {
                    hiddenColumns.Add(column.Index);
                }
            }
        }

        var currentRow = -1;
        var isHiddenRow = false;

        foreach (Cell cell in Cells)
        {
            // These are non-empty cells
            if (cell.Value == null)
                continue;

            // Row changes drive line breaks: a newline is written only if the previous row
            // produced output, so empty rows add no blank lines.
            if (cell.Row != currentRow)
            {
                // We send newline only after at least one content line has been sent
                if (currentRow != -1 && noContentFoundInAnyRow)
                    hiddenContent.AppendLine("");

                currentRow = cell.Row;
                noContentFoundInAnyRow = false;
                // Row visibility is looked up once per row, not per cell.
                isHiddenRow = !hiddenSheetAndContent && Cells.Rows[currentRow].IsHidden;
            }

            if (hiddenSheetAndContent)
            {
                // Extract all cells content variable is set to true
                WriteContentIntoFile(cell.Value.ToString()!);
                noContentFoundInAnyRow = true;
            }

            else
            {
                // Condition 1: Hidden Columns and/or Hidden Rows 
                if (isHiddenRow || hiddenColumns!.Contains(cell.Column))
                {
                    WriteContentIntoFile(cell.Value.ToString()!);
                    hiddenContent.Append(" ");
                    noContentFoundInAnyRow = true;
                    continue;
                }


                // Get Cell Style
                cellStyle = cell.GetStyle();

                // Condition 3: Very Hidden Cell 
                // Cell with “Hidden Custom Format” happens when user enters ";;;" characters in 
                // the Custom Number Format of cell. With this format there wont be any visible content  
                // in the cell itself.
                if (cellStyle.Custom.ToString().Equals(CUSTOMFORMAT))
                {
                    WriteContentIntoFile(cell.Value.ToString()!);
                    hiddenContent.Append(" ");
                    noContentFoundInAnyRow = true;
                    continue;
                }

                // Condition 4: Content in Same Font/Background Color in Cell 
                // Condition 5: Content in Same Font/Background Color in group cells
                if (!cellStyle.Font.Color.IsEmpty || !cellStyle.ForegroundColor.IsEmpty)
                {
                    if (cellStyle.Font.Color.IsEmpty)
                    {
                        cellStyle.Font.Color = Color.Black;
                    }

                    if (cellStyle.ForegroundColor.IsEmpty)
                    {
                        cellStyle.ForegroundColor = Color.White;
                    }
                    // Alpha is ignored; only RGB equality counts as text matching its background.
                    if (cellStyle.Font.Color.IsRgbEquivalentTo(cellStyle.ForegroundColor))
                    {
                        WriteContentIntoFile(cell.Value.ToString()!);
                        noContentFoundInAnyRow = true;
                    }
                }
            }

            if (noContentFoundInAnyRow)
                hiddenContent.Append(" ");
        }
        // We send newline only after at least one content line has been sent

        if (currentRow != -1 && noContentFoundInAnyRow)
            hiddenContent.AppendLine("");

        // Write the Hidden Content to file. 
        if (hiddenContent.Length > 0)
        {
            WriteToFile(hiddenContent.ToString());
        }
    }

    /// <summary>
    /// A hidden shape is always reported; a visible one only when its text colour matches its fill
    /// colour.
    /// </summary>
    private void ExtractTextFromShape(Shape shape, bool shapeHidden)
    {
        var shapeContent = shape.Text;
        if (string.IsNullOrEmpty(shapeContent))
            return;

        if (shapeHidden)
        {
            WriteContentIntoFile(shapeContent);
            hiddenContent.AppendLine(""); //Cell -line-Break
            return;
        }

        if (shape.Fill.Transparency > 0 || shape.IsHidden)
        {
            if (shape.Fill.SolidFill.CellsColor.Color.IsRgbEquivalentTo(shape.Font.Color))
            {
                WriteContentIntoFile(shapeContent);
                hiddenContent.AppendLine(""); //Cell -line-Break
            }
        }
        else
        {
            if (shape.Fill.SolidFill.Color.IsRgbEquivalentTo(shape.Font.Color))
            {
                WriteContentIntoFile(shapeContent);
                hiddenContent.AppendLine(""); //Cell -line-Break
            }
        }
    }


    private void ExtractGroupShape(Shape groupShape, bool shapeHidden)
    {
        Shape mShape = null!;
        // Nested groups are walked recursively, with the outer hidden flag kept for every level.
        for (var i = 0; i < ((GroupShape)groupShape).GetGroupedShapes().Length; i++)
        {
            mShape = ((GroupShape)groupShape)[i];
            if (mShape is GroupShape)
            {
                ExtractGroupShape(mShape, shapeHidden || mShape.IsHidden);
            }
            else
            {
                ExtractTextFromShape(mShape, shapeHidden || mShape.IsHidden);
            }
        }
    }
    /// <summary>
    /// Adds the sheet header before the first hit and flushes once the buffer passes 32000
    /// characters, so large sheets stream out in pieces.
    /// </summary>
    private void WriteContentIntoFile(String hiddenText)
    {
        if (!sheetNameAdded)
        {
            hiddenContent.Append("Sheet Name: ").AppendLine(sheetName);
            sheetNameAdded = true;
        }
        if (hiddenContent.Length > 32000)
        {
            WriteToFile(hiddenContent.ToString());
            hiddenContent.Clear();
        }
        hiddenContent.Append(hiddenText);
    }
    #endregion

    #region private variables
    private StringBuilder hiddenContent = null!;
    private bool sheetNameAdded;
    private Workbook? _workBook;
    private Stream? _fileStream;
    #endregion
}
