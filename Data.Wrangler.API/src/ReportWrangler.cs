/*
 * Builds source-selection reports as text, CSV and PDF files and returns a CreateReportResult that
 * describes what was written. Each public Create method checks its input and gets a target path
 * from GenerateAndValidateReportPath, which also decides whether an existing file may be replaced.
 * It then builds its lines or an Aspose PDF Document and writes them, and UpdateLogAndResults
 * records each written file on the result. CSV reports go through OutputCsvReport, which splits
 * the data into numbered files once it exceeds MaxCsvReportLineCount lines. Failures are logged
 * and added to the result as ErrorData instead of being thrown, and ElapsedTime is set only when
 * the result ends successful.
 */
using Aspose.Pdf;
using Aspose.Pdf.Text;
using Data.Wrangler.API.Common;
using Data.Wrangler.API.DataObjects;
using Data.Wrangler.API.Enums;
using Data.Wrangler.API.Exceptions;
using Data.Wrangler.API.Interfaces;
using Data.Wrangler.API.Interfaces.DataObjects;
using Data.Wrangler.API.Results;
using Data.Wrangler.API.Results.DataObjects;
using VELMELIA.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;

namespace Data.Wrangler.API
{
    /// <inheritdoc />
    /// <summary>
    /// API used for the writing of Source Selection Reports.
    /// </summary>
    public class ReportWrangler : IReportWrangler
    {
        /// <summary>
        /// Graph page headings: the first page of each graph gets the GraphHeader text and any
        /// later page of the same graph gets the shorter PageTwoHeader text, chosen by
        /// CreateGraphHeader and CreateGraphPageTwoHeader.
        /// </summary>
        private const string ByCountGraphHeader = "Counts of File Types As Percentages of Total Files Selected";
        private const string ByCountPageTwoHeader = "[Counts As Percentages, Continued]";
        private const string BySizeGraphHeader = "Sizes of File Types As Percentages of Total Files Selected";
        private const string BySizePageTwoHeader = "[Sizes As Percentages, Continued]";
        /// <summary>
        /// Column order must match the six fields built per row in CreateFileSelectionReport:
        /// quoted path, name, extension and type, then an unquoted size and a Yes/No inclusion
        /// flag.
        /// </summary>
        private const string FileSelectionReportHeader = "File Path,File Name,File Extension,File Type,File Size (bytes),File Was Included";
        /// <summary>
        /// Data-line limit per CSV file, header not counted; OutputCsvReport splits anything larger
        /// into numbered files of at most this many data lines each.
        /// </summary>
        private const int MaxCsvReportLineCount = 1000000;
        /// <summary>
        /// Bars per PDF graph page; when the bar index is a multiple of this value, a new page and
        /// a new bordered table start.
        /// </summary>
        private const int MaxGraphRowsPerPage = 48;
        /// <summary>
        /// Filetype rows per PDF summary table page; also used to work out how many table pages
        /// there will be, which decides which table receives the totals row.
        /// </summary>
        private const int MaxTableRowsPerPage = 38;
        /// <summary>
        /// Base header for the PST tree report; CreatePstFolderTreeReport appends one ", Subfolder
        /// n" column for each deeper folder level it meets while building rows.
        /// </summary>
        private const string PstFolderTreeReportHeader = "File Path,File Name,Size (KB),Message Count, Root Folder";
        private const string ReportColumn1HeaderText = "Description";
        private const string ReportColumn2HeaderText = "Files";
        private const string ReportColumn3HeaderText = "Size (GB)";
        /// <summary>
        /// Placed in the first header row by CreateReportTableHeader, in a cell spanning the last
        /// two columns, above Oldest and Newest.
        /// </summary>
        private const string ReportColumn45HeaderText = "Creation Date";
        private const string ReportColumn4HeaderText = "Oldest";
        private const string ReportColumn5HeaderText = "Newest";
        /// <summary>
        /// Looked up in the directory of the executing assembly for the logo on the first page of
        /// the PDF report.
        /// </summary>
        private const string ReportLogoFileName = "DataWranglerReportLogo.png";
        private const string ReportTitleText = "Source Selection File Type Report";
        /// <summary>
        /// Matches the nine fields per row in CreateSourceSelectionMetadataReport; the three dates
        /// are written unquoted and the attribute list is quoted.
        /// </summary>
        private const string SourceSelectionMetadataReportHeader = "File Path,File Name,File Extension,File Type,File Size (bytes),Created Date,Last Accessed Date,Last Modified Date,Attributes";
        /// <summary>
        /// Column order matches the rows in CreateUnusablePstsReport: quoted file name, quoted
        /// directory, then the unquoted status text.
        /// </summary>
        private const string UnusablePstReportHeader = "File Name,File Path,Status";

        /// <summary>
        /// Bar colors for the PDF graphs. Each integer is split into red, green and blue bytes by
        /// GetColorFromValue. Bars take the entries in order and wrap back to the first after the
        /// last.
        /// </summary>
        private static readonly int[] GraphColors =
        {
            15942454, 4149685, 5025616, 16685056, 15212131, 2201330, 9159242, 16668450, 240115, 13425465, 7951688,
            10233776, 48339, 16706107, 6765239, 38536, 16695303, 6323592
        };

        /// <summary>
        /// Constructor for the ReportWrangler.
        /// Initializes the Aspose licenses in memory from the embedded resource.
        /// </summary>
        public ReportWrangler()
        {
            // Runs on every construction, so each new ReportWrangler sets the Aspose PDF license
            // again from the embedded resource stream before any Document can be built.
            InitializeAsposeLicenses();
        }

        /// <summary>
        /// Generates an report of the found duplicate files included unfiltered/filtered.
        /// </summary>
        /// <param name="duplicateFilePaths">A list of full file paths of duplicate files.</param>
        /// <param name="reportPath">The path where the generated report will be saved.</param>
        /// <param name="reportFileNameTemplate">The file name (plus the timestamp format) where the report will be saved - includes timestamp settings.</param>
        /// <param name="fileNameContainsTimestamp">If true the formatting of the of the given report file name template will be with a timestamp,
        /// if false the plain file format will be used. (The fullReportPath will have a timestamp or not, dependent on this parameter.)</param>
        /// <param name="overwrite">A value indicating whether an existing report should be overwritten, if it exists.</param>
        /// <returns>A Results.CreateReportResult indicating what report was generated.</returns>
        public CreateReportResult CreateDuplicateFilesReport(IList<string> duplicateFilePaths,
            string reportPath, string reportFileNameTemplate, bool fileNameContainsTimestamp, bool overwrite)
        {
            // Taken before validation so the same instant feeds both the timestamped file name and
            // the elapsed-time measurement.
            var start = DateTime.Now;

            var result = new CreateReportResult();

            string fullReportPath;
            bool overwriteNeeded;
            // Resolves the target path first. On failure the helper has already logged the problem
            // and added the error to result, so this method only returns it.
            if (!GenerateAndValidateReportPath(reportPath, reportFileNameTemplate, nameof(this.CreateDuplicateFilesReport), start,
                result, fileNameContainsTimestamp, overwrite, out fullReportPath, out overwriteNeeded))
            {
                Log.Info("ReportWrangler." + nameof(this.CreateDuplicateFilesReport) + "(). Exiting without creating report.");
                return result;
            }

            // The duplicates report must be a text report. A generated name without the text
            // extension is rejected before the input list is checked or anything is written.
            if (!fullReportPath.EndsWith(ApiUtilities.TextReportFileExtension, StringComparison.OrdinalIgnoreCase))
            {
                string strMessage = "ReportWrangler." + nameof(this.CreateDuplicateFilesReport) +
                                          "(). The file name in the generated report path '" + fullReportPath +
                                          "' does not have the correct extension.";
                var ffEx = new FileFormatException(strMessage, fullReportPath);
                Log.Error("Exception: {0}", ffEx.ToLogMessage());
                result.AddError(new ErrorData { Description = strMessage, Exception = ffEx, InputFile = fullReportPath });
                result.Success = false;
                return result;
            }

            // ReSharper disable once PossibleMultipleEnumeration
            if ((duplicateFilePaths == null) || (!duplicateFilePaths.Any()))
            {
                const string strMessage = "ReportWrangler." + nameof(this.CreateDuplicateFilesReport) +
                                          "(). The 'duplicateFilePaths' parameter cannot be null or empty.";
                var argNullEx = new ArgumentNullException(nameof(duplicateFilePaths), strMessage);
                Log.Error("Exception: {0}", argNullEx.ToLogMessage());
                result.AddError(new ErrorData { Description = strMessage, Exception = argNullEx });
                result.Success = false;
                return result;
            }

            // Every listed path must exist when the report is made. The first missing one stops
            // the method with a single error, so later missing paths are not reported in that
            // call.
            foreach (var duplicateFilePath in duplicateFilePaths)
            {

                if (!ApiUtilities.FileExists(duplicateFilePath))
                {
                    string strMessage = "ReportWrangler." + nameof(this.CreateDuplicateFilesReport) +
                                              "(). A file path in the 'duplicateFilePaths' parameter ('" + duplicateFilePath + "') does not exist.";
                    var argEx = new ArgumentException(strMessage, nameof(duplicateFilePaths));
                    Log.Error("Exception: {0}", argEx.ToLogMessage());
                    result.AddError(new ErrorData { Description = strMessage, Exception = argEx });
                    result.Success = false;
                    return result;
                }
            }

            try
            {
                // Writes each duplicate path as its own line with no header row, then records the
                // written file and its size on result through UpdateLogAndResults.
                WriteDataToFile(duplicateFilePaths, fullReportPath, overwriteNeeded, result);

                // ReSharper disable once PossibleMultipleEnumeration
                Log.Info("Number of duplicate files in report: {0:N0}.", duplicateFilePaths.Count);
            }
            catch (Exception ex)
            {
                // Write failures, such as an unwritable directory, are captured here together with
                // the target path instead of propagating to the caller.
                string strMessage = "ReportWrangler." + nameof(this.CreateDuplicateFilesReport) +
                                          "(). Exception thrown while generating report '" + fullReportPath +
                                          "'. Stack trace: " + ex.StackTrace + ". ";
                Log.Error(strMessage + ex.ToLogMessage());
                result.AddError(new ErrorData { Description = strMessage, InputFile = fullReportPath, Exception = ex });
            }

            // Called after the try block so that any error added by the catch is already on the
            // result when success is set.
            result.SetSuccessBasedOnErrors();

            Log.Info("Success: {0}.", result.Success);

            // Elapsed time is stored only on a successful result; a failed result keeps its
            // default ElapsedTime.
            if (result.Success)
            {
                var end = DateTime.Now;
                var diff = end - start;
                result.ElapsedTime = diff;
                Log.Info("ReportWrangler." + nameof(this.CreateDuplicateFilesReport) + "(). Report generated in: {0}.", diff);
            }

            return result;
        }

        /// <summary>
        /// Generates an report of the included and excluded visible and hidden files.
        /// </summary>
        /// <param name="selectedFiles">A dictionary of the selected visible and hidden files, organized by file type.</param>
        /// <param name="unselectedFiles">A dictionary of the unselected visible and hidden files, organized by file type.</param>
        /// <param name="reportPath">The path where the generated report will be saved.</param>
        /// <param name="reportFileNameTemplate">The file name (plus the timestamp format) where the report will be saved - includes timestamp settings.</param>
        /// <param name="fileNameContainsTimestamp">If true the formatting of the of the given report file name template will be with a timestamp,
        /// if false the plain file format will be used. (The fullReportPath will have a timestamp or not, dependent on this parameter.)</param>
        /// <param name="overwrite">A value indicating whether an existing report should be overwritten, if it exists.</param>
        /// <returns>A Results.CreateReportResult indicating what report was generated.</returns>
        public CreateReportResult CreateFileSelectionReport(IDictionary<Filetype, IList<IFileData>> selectedFiles, IDictionary<Filetype, IList<IFileData>> unselectedFiles,
            string reportPath, string reportFileNameTemplate, bool fileNameContainsTimestamp, bool overwrite)
        {
            var start = DateTime.Now;

            var result = new CreateReportResult();

            // Rejected only when both dictionaries are null or empty. One empty side is allowed
            // and simply contributes no rows. Each parameter gets its own error entry so the
            // caller sees both names.
            if ((selectedFiles == null || !selectedFiles.Any()) && (unselectedFiles == null || !unselectedFiles.Any()))
            {
                const string strMessage = "ReportWrangler." + nameof(this.CreateFileSelectionReport) +
                                          "(). The 'selectedFiles' and 'unselectedFiles' parameters cannot both be empty.";
                var argNullEx = new ArgumentNullException(nameof(selectedFiles), strMessage);
                Log.Error("Exception: {0}", argNullEx.ToLogMessage());
                result.AddError(new ErrorData { Description = strMessage, Exception = argNullEx });
                argNullEx = new ArgumentNullException(nameof(unselectedFiles), strMessage);
                Log.Error("Exception: {0}", argNullEx.ToLogMessage());
                result.AddError(new ErrorData { Description = strMessage, Exception = argNullEx });
                result.Success = false;
                return result;
            }

            // Index 0 counts selected files and index 1 unselected files; these counts feed only
            // the summary log lines after a successful write.
            var numSelectedAndUnselectedFiles = new List<int>{0,0};

            try
            {
                var reportData = new List<string>();
                // Two passes over the same code: pass 0 writes the selected files flagged Yes and
                // pass 1 the unselected files flagged No, so all included rows come before all
                // excluded rows.
                for (var i = 0; i < 2; i++)
                {
                    var files = (i == 0) ? selectedFiles : unselectedFiles;
                    var selectionData = (i == 0) ? "Yes" : "No";
                    // A null or empty side is skipped here, which is why the earlier check lets
                    // one side be missing.
                    if ((files != null) && (files.Any()))
                    {
                        foreach (var filetype in files.Keys)
                        {
                            numSelectedAndUnselectedFiles[i] += files[filetype].Count;
                        }
                        // Flattens every filetype's list into one CSV row per file. The extension
                        // column drops the first character, so ".docx" becomes "docx". A blank
                        // extension, or one that trims to a single character such as ".", gives an
                        // empty field.
                        reportData.AddRange(files.Keys.SelectMany(filetype => files[filetype],
                                (filetype, fileData) => new { filetype, fileData })
                            .Select(entry => new { entry, extension = string.IsNullOrWhiteSpace(entry.fileData.Extension) || entry.fileData.Extension.Trim().Length == 1 ? string.Empty : entry.fileData.Extension.Substring(1) })
                            .Select(line => string.Format("\"{0}\",\"{1}\",\"{2}\",\"{3}\",{4},{5}",
                                line.entry.fileData.Path,
                                line.entry.fileData.FullName,
                                line.extension,
                                ApiUtilities.TypeString(line.entry.filetype),
                                line.entry.fileData.Size,
                                selectionData))
                        );
                    }
                }

                // Header insertion, path and extension checks, splitting past
                // MaxCsvReportLineCount and writing all happen in OutputCsvReport, which adds its
                // own errors to result.
                OutputCsvReport(reportData, FileSelectionReportHeader, result, reportPath, reportFileNameTemplate,
                    nameof(this.CreateFileSelectionReport), fileNameContainsTimestamp, overwrite, start);
            }
            catch (Exception ex)
            {
                string strMessage = "ReportWrangler." + nameof(this.CreateFileSelectionReport) +
                                          "(). Exception thrown while generating report. Stack trace: " + ex.StackTrace + ". ";
                Log.Error(strMessage + ex.ToLogMessage());
                result.AddError(new ErrorData { Description = strMessage, Exception = ex });
            }

            result.SetSuccessBasedOnErrors();

            Log.Info("Success: {0}.", result.Success);

            if (result.Success)
            {
                var end = DateTime.Now;
                var diff = end - start;
                result.ElapsedTime = diff;

                // The null-conditional counts let a null side log zero file types instead of
                // throwing after a successful write.
                Log.Info("Number of selected files in report: {0:N0}, in {1} file types.", numSelectedAndUnselectedFiles[0], selectedFiles?.Keys.Count ?? 0);
                Log.Info("Number of unselected files in report: {0:N0}, in {1} file types.", numSelectedAndUnselectedFiles[1], unselectedFiles?.Keys.Count ?? 0);
                Log.Info("Number of report files created: {0}", result.NumberOfFilesCreated);
                Log.Info("ReportWrangler." + nameof(this.CreateFileSelectionReport) + "(). Report generated in: {0}.", diff);
            }

            return result;
        }

        /// <summary>
        /// Generates a report with information on all of the PST files where
        /// the input PST is a path to a directory containing multiple PST's.
        /// This version creates full folder tree hierarchies in the output.
        /// </summary>
        /// <param name="pstFoldersByFilePath">A list of lists of IPstFolder values, with folder metadata for all of the folders in the PST files,
        /// by file path.</param>
        /// <param name="reportPath">The path where the generated report will be saved.</param>
        /// <param name="reportFileNameTemplate">The file name (plus the timestamp format) where the report will be saved - includes timestamp settings.</param>
        /// <param name="fileNameContainsTimestamp">If true the formatting of the of the given report file name template will be with a timestamp,
        /// if false the plain file format will be used. (The fullReportPath will have a timestamp or not, dependent on this parameter.)</param>
        /// <param name="overwrite">A value indicating whether an existing report should be overwritten, if it exists.</param>
        /// <returns>A Results.CreateReportResult indicating what report was generated.</returns>
        public CreateReportResult CreatePstFolderTreeReport(
            IDictionary<string, IList<IPstFolder>> pstFoldersByFilePath,
            string reportPath, string reportFileNameTemplate, bool fileNameContainsTimestamp, bool overwrite)
        {
            var start = DateTime.Now;

            var result = new CreateReportResult();

            // A null or empty dictionary is rejected before any report path is computed, so no
            // existing file is inspected.
            if (pstFoldersByFilePath == null || !pstFoldersByFilePath.Any())
            {
                const string strMessage = "ReportWrangler." + nameof(this.CreatePstFolderTreeReport) +
                                          "(). The 'pstFoldersByFilePath' parameter cannot be empty.";
                var argNullEx = new ArgumentNullException(nameof(pstFoldersByFilePath), strMessage);
                Log.Error("Exception: {0}", argNullEx.ToLogMessage());
                result.AddError(new ErrorData { Description = strMessage, Exception = argNullEx });
                result.Success = false;
                return result;
            }

            try
            {
                var headerText = PstFolderTreeReportHeader;
                // Deepest folder level seen so far across all PST files, counting the root as 1.
                // It grows the header by one Subfolder column each time a deeper level appears.
                var maxFolderDepth = 1;
                var reportData = new List<string>();
                foreach (var pstFilePath in pstFoldersByFilePath.Keys)
                {
                    // Directory and file name are written unquoted as the first two CSV fields of
                    // every row for this PST.
                    var directoryPath = Path.GetDirectoryName(pstFilePath);
                    var fileName = Path.GetFileName(pstFilePath);
                    var pstFolders = pstFoldersByFilePath[pstFilePath];
                    // Stack of folder names from the root down to the current folder. It is reset
                    // for each PST file so folder paths never mix between files.
                    var folderNames = new List<string>();
                    foreach (var pstFolder in pstFolders)
                    {
                        // Size is divided by 1024 for the KB column; the trailing comma leads into
                        // the quoted folder-name fields appended below.
                        var reportLine = $"{directoryPath},{fileName},{pstFolder.Size/1024},{pstFolder.MessageCount},";
                        // Depth is treated as 0-based with the root at 0, so folderDepth is the
                        // number of names in the path down to this folder.
                        var folderDepth = pstFolder.Depth + 1;
                        // Example: the first folder at Depth 1 raises maxFolderDepth from 1 to 2
                        // and appends ", Subfolder 1"; a later Depth 2 folder appends ", Subfolder
                        // 2". Rows for shallower folders simply have fewer fields.
                        if (folderDepth > maxFolderDepth)
                        {
                            headerText += $", Subfolder {pstFolder.Depth}";
                            maxFolderDepth = folderDepth;
                        }
                        // A folder one level deeper than the current path is pushed; otherwise the
                        // path is cut back to its depth and its own slot is replaced. Example:
                        // Root(0), Inbox(1), Sub(2), Sent(1) give [Root], [Root,Inbox],
                        // [Root,Inbox,Sub], then GetRange(0,2) and replacing index 1 give
                        // [Root,Sent].
                        if (folderDepth > folderNames.Count)
                        {
                            folderNames.Add(pstFolder.Name);
                        }
                        else
                        {
                            folderNames = folderNames.GetRange(0, folderDepth);
                            folderNames[pstFolder.Depth] = pstFolder.Name;
                        }
                        // Each name in the path becomes its own quoted CSV field, so the root
                        // lands under Root Folder and deeper names fall under the Subfolder
                        // columns.
                        reportLine += "\"" + String.Join("\",\"", folderNames) + "\"";
                        reportData.Add(reportLine);
                    }
                }

                // headerText is final only after every row has been built, which is why it is
                // passed here and not fixed at the start.
                OutputCsvReport(reportData, headerText, result, reportPath, reportFileNameTemplate,
                    nameof(this.CreatePstFolderTreeReport), fileNameContainsTimestamp, overwrite, start);
            }
            catch (Exception ex)
            {
                string strMessage = "ReportWrangler." + nameof(this.CreatePstFolderTreeReport) +
                                          "(). Exception thrown while generating report. Stack trace: " + ex.StackTrace + ". ";
                Log.Error(strMessage + ex.ToLogMessage());
                result.AddError(new ErrorData { Description = strMessage, Exception = ex });
            }

            result.SetSuccessBasedOnErrors();

            Log.Info("Success: {0}.", result.Success);

            if (result.Success)
            {
                var end = DateTime.Now;
                var diff = end - start;
                result.ElapsedTime = diff;
                Log.Info("Number of report files created: {0}", result.NumberOfFilesCreated);
                Log.Info("ReportWrangler." + nameof(this.CreatePstFolderTreeReport) + "(). Report generated in: {0}.", diff);
            }

            return result;
        }

        /// <summary>
        /// Generates an executive summary-only pdf file type report.
        /// </summary>
        /// <param name="files">A dictionary of filetypes with a corresponding collection of files of that filetype.</param>
        /// <param name="reportPath">The path where the generated report will be saved.</param>
        /// <param name="reportFileNameTemplate">The file name (plus the timestamp format) where the report will be saved - includes timestamp settings.</param>
        /// <param name="fileNameContainsTimestamp">If true the formatting of the of the given report file name template will be with a timestamp,
        /// if false the plain file format will be used. (The fullReportPath will have a timestamp or not, dependent on this parameter.)</param>
        /// <param name="overwrite">A value indicating whether an existing report should be overwritten, if it exists.</param>
        /// <returns>A Results.CreateReportResult indicating what report was generated.</returns>
        public CreateReportResult CreateSourceSelectionFiletypeReport(IDictionary<Filetype, IList<IFileData>> files,
            string reportPath, string reportFileNameTemplate, bool fileNameContainsTimestamp, bool overwrite)
        {
            var start = DateTime.Now;

            var result = new CreateReportResult();

            string fullReportPath;
            bool overwriteNeeded;
            if (!GenerateAndValidateReportPath(reportPath, reportFileNameTemplate, nameof(this.CreateSourceSelectionFiletypeReport), start,
                result, fileNameContainsTimestamp, overwrite, out fullReportPath, out overwriteNeeded))
            {
                Log.Info("ReportWrangler." + nameof(this.CreateSourceSelectionFiletypeReport) + "(). Exiting without creating report.");
                return result;
            }

            // The filetype report must be a PDF path. The check runs after the path helper, so it
            // tests the name produced after any timestamp formatting.
            if (!fullReportPath.EndsWith(ApiUtilities.PdfReportFileExtension, StringComparison.OrdinalIgnoreCase))
            {
                string strMessage = "ReportWrangler." + nameof(this.CreateSourceSelectionFiletypeReport) +
                                          "(). The file name in the generated report path '" + fullReportPath +
                                          "' does not have the correct extension.";
                var ffEx = new FileFormatException(strMessage, fullReportPath);
                Log.Error("Exception: {0}", ffEx.ToLogMessage());
                result.AddError(new ErrorData { Description = strMessage, Exception = ffEx, InputFile = fullReportPath });
                result.Success = false;
                return result;
            }

            try
            {
                // 612 by 792 points is an 8.5 by 11 inch page at 72 points per inch; the margins
                // are one inch and half an inch.
                var fileReport = new Document
                {
                    PageInfo =
                    {
                        Width = 612,
                        Height = 792,
                        Margin = new MarginInfo(72, 36, 72, 36)
                    }
                };

                // Aggregates count, total size and creation-date range per filetype. A null files
                // dictionary throws here inside the try and is recorded by the catch below.
                var summaryData = GenerateReportData(files);

                TextFragment title;

                Cell cell;

                // table and page are replaced each time a new summary page starts, and later rows
                // reuse them until that page's table is closed.
                Table table = null;

                Page page = null;

                var cellMargin = new MarginInfo(0, 0, 0, 5);

                // Running index over filetypes; its remainder by MaxTableRowsPerPage decides when
                // a new table and page start.
                var fileTypeIndex = 0;

                // Counts the table pages closed so far; when it reaches totalNumPages, the totals
                // row is appended to the table being closed.
                var rowOnPage = 0;

                // Integer division plus one. Example: 50 filetypes give 50 / 38 + 1 = 2 pages.
                var totalNumPages = (summaryData.FiletypeData.Count / MaxTableRowsPerPage) + 1;

                foreach (var filetype in summaryData.FiletypeData.Keys)
                {
                    // Indexes 0, 38, 76 and so on open a fresh page and table. Only the first page
                    // gets the logo, title and As Of line, but every table gets the two
                    // column-header rows.
                    if (fileTypeIndex % MaxTableRowsPerPage == 0)
                    {
                        table = new Table
                        {
                            ColumnWidths = "150 50 70 20 70 70",
                            Margin = new MarginInfo(0, 0, 0, 10)
                        };
                        page = fileReport.Pages.Add();
                        if (fileTypeIndex == 0)
                        {
                            CreateTablePageOneHeader(page, start);
                        }
                        CreateReportTableHeader(table);
                    }

                    // Each data row has six cells to match ColumnWidths: type name, file count,
                    // size in gigabytes, a blank spacer, oldest and newest creation dates.
                    var data = summaryData.FiletypeData[filetype];

                    var row = table.Rows.Add();

                    title = new TextFragment(ApiUtilities.TypeString(filetype));
                    cell = new Cell{Margin = cellMargin};
                    cell.Paragraphs.Add(title);
                    row.Cells.Add(cell);

                    // Counts use the n0 format with group separators and right alignment so they
                    // line up under the Files header.
                    title = new TextFragment(string.Format("{0:n0}", data.FileCount)) 
                        { TextState = { HorizontalAlignment = HorizontalAlignment.Right } };
                    cell = new Cell { Margin = cellMargin };
                    cell.Paragraphs.Add(title);
                    row.Cells.Add(cell);

                    // Size is shown in gigabytes with three decimals, using
                    // ApiUtilities.InGigabytes on the per-type byte total.
                    title = new TextFragment(string.Format("{0:n3}", ApiUtilities.InGigabytes(data.TotalSize)))
                        { TextState = { HorizontalAlignment = HorizontalAlignment.Right } };
                    cell = new Cell { Margin = cellMargin };
                    cell.Paragraphs.Add(title);
                    row.Cells.Add(cell);

                    // Blank spacer cell in the narrow fourth column, keeping the date columns
                    // apart from the size column.
                    row.Cells.Add(" ");

                    // Dates use the short date pattern of the current culture. A type whose files
                    // all have DateTime.MinValue creation times keeps DateTime.MaxValue as its
                    // MinDate from GenerateReportData.
                    title = new TextFragment(data.MinDate.ToString("d"));
                    cell = new Cell { Margin = cellMargin };
                    cell.Paragraphs.Add(title);
                    row.Cells.Add(cell);

                    title = new TextFragment(data.MaxDate.ToString("d"));
                    cell = new Cell { Margin = cellMargin };
                    cell.Paragraphs.Add(title);
                    row.Cells.Add(cell);

                    fileTypeIndex++;
                    // A table is closed and added to its page when it holds MaxTableRowsPerPage
                    // rows or the last filetype has been written. Example with 50 types: the first
                    // table closes at index 38 (rowOnPage 1) and the second at 50 (rowOnPage 2),
                    // which equals totalNumPages and gets the totals row.
                    if (fileTypeIndex % MaxTableRowsPerPage == 0 || fileTypeIndex == summaryData.FiletypeData.Count) 
                    {
                        rowOnPage++;
                        if (rowOnPage == totalNumPages)
                        {
                            // The top border separates the totals from the per-type rows; the
                            // first cell is left blank under the Description column.
                            var border = new BorderInfo(BorderSide.Top);
                            var totalsRow = table.Rows.Add();
                            totalsRow.Border = border;
                            totalsRow.Cells.Add(" ");

                            // Totals follow the same cell order as the data rows, in bold, so they
                            // sit under Files, Size, Oldest and Newest.
                            title = new TextFragment(string.Format("{0:n0}", summaryData.TotalFileCount)) 
                                { TextState = { HorizontalAlignment = HorizontalAlignment.Right, FontStyle = FontStyles.Bold } };
                            cell = new Cell { Margin = cellMargin };
                            cell.Paragraphs.Add(title);
                            totalsRow.Cells.Add(cell);

                            title = new TextFragment(string.Format("{0:n3}", ApiUtilities.InGigabytes(summaryData.TotalFileSize)))
                                { TextState = { HorizontalAlignment = HorizontalAlignment.Right, FontStyle = FontStyles.Bold } };
                            cell = new Cell { Margin = cellMargin };
                            cell.Paragraphs.Add(title);
                            totalsRow.Cells.Add(cell);

                            totalsRow.Cells.Add(" ");

                            title = new TextFragment(summaryData.MinDate.ToString("d")) { TextState = { FontStyle = FontStyles.Bold} };
                            cell = new Cell { Margin = cellMargin };
                            cell.Paragraphs.Add(title);
                            totalsRow.Cells.Add(cell);

                            title = new TextFragment(summaryData.MaxDate.ToString("d")) { TextState = { FontStyle = FontStyles.Bold } };
                            cell = new Cell { Margin = cellMargin };
                            cell.Paragraphs.Add(title);
                            totalsRow.Cells.Add(cell);
                        }
                        // The table is added only after its rows are complete, so each summary
                        // page holds exactly one table.
                        page.Paragraphs.Add(table);
                    }
                }

                // These hold fractions of the whole, not percentages, because the p2 format later
                // multiplies by 100. Example: 25 of 200 files gives 0.125, shown as 12.50%.
                var fileTypeCount = new Dictionary<Filetype, double>();
                var fileTypeSize = new Dictionary<Filetype, double>();

                foreach (var ft in summaryData.FiletypeData.Keys)
                {
                    var data = summaryData.FiletypeData[ft];

                    // Casting to double avoids integer division; a zero total yields NaN or
                    // infinity instead of an exception.
                    var countPercent = (double)data.FileCount / summaryData.TotalFileCount;
                    var sizePercent = (double)data.TotalSize / summaryData.TotalFileSize;

                    fileTypeCount.Add(ft, countPercent);
                    fileTypeSize.Add(ft, sizePercent);
                }

                Table graphTable = null;

                // Pass 0 draws the by-count graph and pass 1 the by-size graph, each starting on
                // its own new page.
                for (var i = 0; i < 2; i++)
                {
                    var colors = (i == 0) ? fileTypeCount.Keys : fileTypeSize.Keys;

                    // colorIndex restarts for each graph, so both graphs walk GraphColors from the
                    // same first entry.
                    var colorIndex = 0;

                    // fileTypeIndex is reused from the table loop and reset so that the paging of
                    // each graph counts from its own first bar.
                    fileTypeIndex = 0;

                    foreach (var filetype in colors)
                    {
                        // Every MaxGraphRowsPerPage bars a new bordered table and page start; a
                        // graph's first page gets the large header and its later pages the smaller
                        // continued header.
                        if (fileTypeIndex % MaxGraphRowsPerPage == 0)
                        {
                            graphTable = new Table
                            {
                                ColumnWidths = "1200",
                                Margin = new MarginInfo(0, 0, 0, 6),
                                Border = new BorderInfo(BorderSide.All)
                            };
                            page = fileReport.Pages.Add();
                            if (fileTypeIndex == 0)
                            {
                                CreateGraphHeader(page, i);
                            }
                            else
                            {
                                CreateGraphPageTwoHeader(page, i);
                            }
                        }

                        // The same filetype key picks the count fraction on pass 0 and the size
                        // fraction on pass 1.
                        var percent = (i == 0) ? fileTypeCount[filetype] : fileTypeSize[filetype];

                        // Bar length is 250 points at 100%, truncated to int. Example: 0.25 gives
                        // 62, so the inner row is 125 points of label, 62 of colored bar and 120
                        // for the percent text.
                        var barWidth = (int)(250 * percent);
                        title = new TextFragment(ApiUtilities.TypeString(filetype)) { TextState = { FontSize = 10, FontStyle = FontStyles.Bold } };
                        cell = new Cell { Margin = new MarginInfo(0, 0, 4, 0) };
                        cell.Paragraphs.Add(title);

                        // Each bar is a one-row nested table placed in a single cell of
                        // graphTable, which keeps label, bar and percent on one line.
                        var row3 = new Table { ColumnWidths = $"125 {barWidth} 120", Margin = new MarginInfo(4, 2, 4, 2) };

                        row3.Rows.Add().Cells.Add(cell);
                        title = new TextFragment(" ") { TextState = { FontSize = 10 } };
                        // The bar is a cell holding a single space on a colored background; its
                        // width comes only from the nested table's ColumnWidths.
                        cell = new Cell { BackgroundColor = GetColorFromValue(GraphColors[colorIndex]) };
                        cell.Paragraphs.Add(title);
                        row3.Rows[0].Cells.Add(cell);
                        colorIndex++;
                        // Wraps to the first color once the list is used up, so colors repeat when
                        // there are more filetypes than entries.
                        if (colorIndex == GraphColors.Length)
                        {
                            colorIndex = 0;
                        }
                        // Percent text uses p2, e.g. 0.125 becomes 12.50% in the current culture's
                        // percent format.
                        title = new TextFragment(string.Format("{0:p2}", percent)) { TextState = { FontSize = 10, FontStyle = FontStyles.Bold } };
                        cell = new Cell { Margin = new MarginInfo(4, 0, 0, 0) };
                        cell.Paragraphs.Add(title);
                        row3.Rows[0].Cells.Add(cell);

                        var row4 = graphTable.Rows.Add();
                        var cell2 = new Cell();
                        cell2.Paragraphs.Add(row3);
                        row4.Cells.Add(cell2);

                        fileTypeIndex++;
                        // New graph pages start every MaxGraphRowsPerPage rows, and a table is
                        // added to its page when that page is full or at the last type.
                        if (fileTypeIndex % MaxGraphRowsPerPage == 0 || fileTypeIndex == summaryData.FiletypeData.Count)
                        {
                            page.Paragraphs.Add(graphTable);
                        }
                    }
                }
                
                // Paragraph processing runs before the stamp loop, so stamps are applied to the
                // pages that exist after layout.
                fileReport.ProcessParagraphs();

                // One stamp object is reused: its Value is changed before each AddStamp, which
                // gives every page a centered footer such as "– 3 –".
                var stamp = new TextStamp("") { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Bottom, BottomMargin = 5 };
                foreach (var p in fileReport.Pages)
                {
                    stamp.Value = $"– {p.Number} –";
                    p.AddStamp(stamp);
                }

                // Saved to the validated path; UpdateLogAndResults then reads the saved file's
                // size from disk and records it on result.
                fileReport.Save(fullReportPath);
                UpdateLogAndResults(fullReportPath, overwriteNeeded, result);
            }
            catch (Exception ex)
            {
                string strMessage = "ReportWrangler.CreateSourceSelectionReport" +
                                          "(). Exception thrown while generating report. Stack trace: " + ex.StackTrace + ". ";
                Log.Error(strMessage + ex.ToLogMessage());
                result.AddError(new ErrorData { Description = strMessage, Exception = ex });
            }

            result.SetSuccessBasedOnErrors();

            Log.Info("Success: {0}.", result.Success);

            if (result.Success)
            {
                var end = DateTime.Now;
                var diff = end - start;
                result.ElapsedTime = diff;
                Log.Info("ReportWrangler.CreateSourceSelectionReport(). Report generated in: {0}.", diff);
            }

            return result;
        }

        /// <summary>
        /// Generates a line-by-line csv file type report with metadata about each file.
        /// </summary>
        /// <param name="files">A dictionary of filetypes with a corresponding collection of files of that filetype.</param>
        /// <param name="reportPath">The path where the generated report will be saved.</param>
        /// <param name="reportFileNameTemplate">The file name (plus the timestamp format) where the report will be saved - includes timestamp settings.</param>
        /// <param name="fileNameContainsTimestamp">If true the formatting of the given report file name template will be with a timestamp,
        /// if false the plain file format will be used. (The fullReportPath will have a timestamp or not, dependent on this parameter.)</param>
        /// <param name="overwrite">A value indicating whether an existing report should be overwritten, if it exists.</param>
        /// <returns>A Results.CreateReportResult indicating what report was generated.</returns>
        public CreateReportResult CreateSourceSelectionMetadataReport(IDictionary<Filetype, IList<IFileData>> files,
            string reportPath, string reportFileNameTemplate, bool fileNameContainsTimestamp, bool overwrite)
        {
            var start = DateTime.Now;

            var result = new CreateReportResult();

            try
            {
                var reportData = new List<string>();
                // Same flattening and extension trimming as the file selection report, plus three
                // timestamps and the attribute list per row. The timestamps use the default
                // DateTime text of the current culture. A null files dictionary throws here inside
                // the try and ends up as an error on result.
                reportData.AddRange(files.Keys.SelectMany(filetype => files[filetype],
                    (filetype, fileData) => new { filetype, fileData })
                    .Select(entry => new { entry, extension = string.IsNullOrWhiteSpace(entry.fileData.Extension) || entry.fileData.Extension.Trim().Length == 1 ? string.Empty : entry.fileData.Extension.Substring(1) })
                    .Select(line => string.Format("\"{0}\",\"{1}\",\"{2}\",\"{3}\",{4},{5},{6},{7},\"{8}\"",
                        line.entry.fileData.Path,
                        line.entry.fileData.FullName,
                        line.extension,
                        ApiUtilities.TypeString(line.entry.filetype),
                        line.entry.fileData.Size,
                        line.entry.fileData.CreationTime,
                        line.entry.fileData.LastAccessTime,
                        line.entry.fileData.LastWriteTime,
                        line.entry.fileData.GetAttributeList()))
                    );

                // An empty files dictionary still reaches OutputCsvReport and produces a file that
                // holds only the header line.
                OutputCsvReport(reportData, SourceSelectionMetadataReportHeader, result, reportPath, reportFileNameTemplate,
                    nameof(this.CreateSourceSelectionMetadataReport), fileNameContainsTimestamp, overwrite, start);
            }
            catch (Exception ex)
            {
                string strMessage = "ReportWrangler." + nameof(this.CreateSourceSelectionMetadataReport) +
                                          "(). Exception thrown while generating report. Stack trace: " + ex.StackTrace + ". ";
                Log.Error(strMessage + ex.ToLogMessage());
                result.AddError(new ErrorData { Description = strMessage, Exception = ex });
            }

            result.SetSuccessBasedOnErrors();

            Log.Info("Success: {0}.", result.Success);

            if (result.Success)
            {
                var end = DateTime.Now;
                var diff = end - start;
                result.ElapsedTime = diff;
                Log.Info("Number of report files created: {0}", result.NumberOfFilesCreated);
                Log.Info("ReportWrangler." + nameof(this.CreateSourceSelectionMetadataReport) + "(). Report generated in: {0}.", diff);
            }

            return result;
        }

        /// <summary>
        /// Generates a report of the PST files that were unusable because they were corrupt or inaccessible.
        /// </summary>
        /// <param name="unusablePsts">A dictionary of lists; the lists are organized by status (inaccessible/corrupt), and the lists are of PST's in that state.</param>
        /// <param name="reportPath">The path where the generated report will be saved.</param>
        /// <param name="reportFileNameTemplate">The file name (plus the timestamp format) where the report will be saved - includes timestamp settings.</param>
        /// <param name="fileNameContainsTimestamp">If true the formatting of the of the given report file name template will be with a timestamp,
        /// if false the plain file format will be used. (The fullReportPath will have a timestamp or not, dependent on this parameter.)</param>
        /// <param name="overwrite">A value indicating whether an existing report should be overwritten, if it exists.</param>
        /// <returns>A Results.CreateReportResult indicating what report was generated.</returns>
        public CreateReportResult CreateUnusablePstsReport(IDictionary<PstStatus, IList<string>> unusablePsts, 
            string reportPath, string reportFileNameTemplate, bool fileNameContainsTimestamp, bool overwrite)
        {
            var start = DateTime.Now;

            var result = new CreateReportResult();

            // Verify the input data
            if (unusablePsts == null || !unusablePsts.Any())
            {
                const string strMessage = "ReportWrangler." + nameof(this.CreateUnusablePstsReport) +
                                          "(). The 'unusablePsts' parameter cannot be empty.";
                var argNullEx = new ArgumentNullException(nameof(unusablePsts), strMessage);
                Log.Error("Exception: {0}", argNullEx.ToLogMessage());
                result.AddError(new ErrorData { Description = strMessage, Exception = argNullEx });
                result.Success = false;
                return result;
            }

            // Every mismatch is collected before returning, so the caller sees all PSTs whose
            // actual status disagrees with the key they were listed under.
            var showError = false;
            foreach (var status in unusablePsts.Keys)
            {
                foreach (var pst in unusablePsts[status])
                {
                    // GetPstWrangler builds a new service provider on each call, so every PST
                    // checked here goes through a newly resolved PstWrangler.
                    var unusablePstStatus = GetPstWrangler().GetPstStatus(pst).Status;
                    if (unusablePstStatus != status)
                    {
                        var strMessage = $"ReportWrangler." + nameof(this.CreateUnusablePstsReport) +
                                                  $"(). The actual status of the file '{pst}' ({unusablePstStatus}) does not match the provided status, {status}.";
                        var argEx = new ArgumentException(strMessage, nameof(unusablePsts));
                        Log.Error("Exception: {0}", argEx.ToLogMessage());
                        result.AddError(new ErrorData { Description = strMessage, Exception = argEx, InputFile = pst});
                        showError = true;
                    }
                }
            }

            // Input validation finishes before any report path is generated, so a status mismatch
            // leaves an existing report file untouched.
            if (showError)
            {
                result.Success = false;
                return result;
            }

            string fullReportPath;
            bool overwriteNeeded;
            // Path and overwrite rules are checked only after every PST status has matched.
            if (!GenerateAndValidateReportPath(reportPath, reportFileNameTemplate, "CreateUnusablePstReport", start,
                result, fileNameContainsTimestamp, overwrite, out fullReportPath, out overwriteNeeded))
            {
                Log.Info("ReportWrangler.CreateUnusablePstReport(). Exiting without creating report.");
                return result;
            }

            if (!fullReportPath.EndsWith(ApiUtilities.CsvReportFileExtension, StringComparison.OrdinalIgnoreCase))
            {
                string strMessage = "ReportWrangler.CreateUnusablePstReport" +
                                          "(). The file name in the generated report path '" + fullReportPath +
                                          "' does not have the correct extension.";
                var ffEx = new FileFormatException(strMessage, fullReportPath);
                Log.Error("Exception: {0}", ffEx.ToLogMessage());
                result.AddError(new ErrorData { Description = strMessage, Exception = ffEx, InputFile = fullReportPath });
                result.Success = false;
                return result;
            }

            try
            {
                // The header goes in as the first line here because this report is written
                // directly with WriteDataToFile, without OutputCsvReport and its splitting.
                var reportData = new List<string> { UnusablePstReportHeader };
            
                // Corrupt rows are written before inaccessible ones. Any other status keys in the
                // dictionary are validated above but produce no rows.
                for (var i = 0; i < 2; i++)
                {
                    var status = (i == 0) ? PstStatus.Corrupted : PstStatus.InUse;
                    var statusText = (i == 0) ? "Corrupt" : "Inaccessible";

                    if (unusablePsts.ContainsKey(status))
                    {
                        var data = unusablePsts[status];
                        if (data.Any())
                        {
                            // Name and directory are quoted fields; the status text is unquoted,
                            // matching UnusablePstReportHeader.
                            reportData.AddRange(
                                data.Select(filePath => "\"" + Path.GetFileName(filePath) + "\",\"" + Path.GetDirectoryName(filePath) + "\"," + statusText));
                        }
                    }
                }

                WriteDataToFile(reportData, fullReportPath, overwriteNeeded, result);
            }
            catch (Exception ex)
            {
                string strMessage = "ReportWrangler.CreateUnusablePstReport" +
                                          "(). Exception thrown while generating report. Stack trace: " + ex.StackTrace + ". ";
                Log.Error(strMessage + ex.ToLogMessage());
                result.AddError(new ErrorData { Description = strMessage, Exception = ex });
            }

            result.SetSuccessBasedOnErrors();

            Log.Info("Success: {0}.", result.Success);

            if (result.Success)
            {
                var end = DateTime.Now;
                var diff = end - start;
                result.ElapsedTime = diff;
                Log.Info("ReportWrangler.CreateUnusablePstReport(). Report generated in: {0}.", diff);
            }

            return result;
        }

        /// <summary>
        /// Gets the stream of the embedded Aspose license resource.
        /// </summary>
        /// <returns>The license resource stream.</returns>
        public static Stream GetAsposeLicenseStream()
        {
            // The resource name must match the license's embedded manifest name;
            // GetManifestResourceStream returns null when no resource has that name.
            return Assembly.GetExecutingAssembly().GetManifestResourceStream("Data.Wrangler.API.Aspose.Total.lic");
        }

        /// <summary>
        /// i selects the graph: 0 gives the counts heading, any other value the sizes heading.
        /// </summary>
        private static void CreateGraphHeader(Page page, int i)
        {
            var header = new TextFragment(i == 0 ? ByCountGraphHeader : BySizeGraphHeader)
            {
                TextState = { FontSize = 14, FontStyle = FontStyles.Bold }
            };
            page.Paragraphs.Add(header);
        }

        private static void CreateGraphPageTwoHeader(Page page, int i)
        {
            var header = new TextFragment(i == 0 ? ByCountPageTwoHeader : BySizePageTwoHeader)
            {
                TextState = { FontSize = 10, FontStyle = FontStyles.Bold }
            };
            page.Paragraphs.Add(header);
        }

        /// <summary>
        /// Adds two header rows to a new table. The first has four blank cells and then a Creation
        /// Date cell spanning two columns. The second names all six columns and has a bottom
        /// border. Each row must fill six column slots to line up with the table's ColumnWidths.
        /// </summary>
        private static void CreateReportTableHeader(Table table)
        {
            var cellMargin = new MarginInfo(0, 2, 20, 0);

            // Row 1
            var row = table.Rows.Add();
            row.Cells.Add(" ");
            row.Cells.Add(" ");
            row.Cells.Add(" ");
            row.Cells.Add(" ");
            var title = new TextFragment(ReportColumn45HeaderText) { TextState = { HorizontalAlignment = HorizontalAlignment.Center, FontStyle = FontStyles.Bold} };
            var cell = new Cell {Margin = cellMargin, ColSpan = 2 };
            cell.Paragraphs.Add(title);
            row.Cells.Add(cell);

            // Row 2
            var border = new BorderInfo(BorderSide.Bottom);
            var row2 = table.Rows.Add();
            row2.Border = border;
            title = new TextFragment(ReportColumn1HeaderText) { TextState = { FontStyle = FontStyles.Bold } };
            cell = new Cell();
            cell.Paragraphs.Add(title);
            row2.Cells.Add(cell);
            title = new TextFragment(ReportColumn2HeaderText) { TextState = { HorizontalAlignment = HorizontalAlignment.Right, FontStyle = FontStyles.Bold } };
            cell = new Cell();
            cell.Paragraphs.Add(title);
            row2.Cells.Add(cell);
            title = new TextFragment(ReportColumn3HeaderText) { TextState = { HorizontalAlignment = HorizontalAlignment.Right, FontStyle = FontStyles.Bold } };
            cell = new Cell();
            cell.Paragraphs.Add(title);
            row2.Cells.Add(cell);
            row2.Cells.Add(" ");
            title = new TextFragment(ReportColumn4HeaderText) { TextState = { FontStyle = FontStyles.Bold } };
            cell = new Cell();
            cell.Paragraphs.Add(title);
            row2.Cells.Add(cell);
            title = new TextFragment(ReportColumn5HeaderText) { TextState = { FontStyle = FontStyles.Bold } };
            cell = new Cell();
            cell.Paragraphs.Add(title);
            row2.Cells.Add(cell);
        }

        /// <summary>
        /// Builds the first-page heading from the logo, the report title and an As Of line showing
        /// the report's start time.
        /// </summary>
        private static void CreateTablePageOneHeader(Page page, DateTime start)
        {
            // If the assembly location has no directory part, the logo name is used on its own.
            var logo = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty, ReportLogoFileName);
            var image = new Image
            {
                File = logo,
                ImageScale = 0.25,
                Margin = new MarginInfo(0, 10, 0, 0)
            };
            page.Paragraphs.Add(image);
            // The logo is the first paragraph because the page is new, so index 0 right-aligns the
            // image.
            page.Paragraphs[0].HorizontalAlignment = HorizontalAlignment.Right;

            var title = new TextFragment(ReportTitleText)
            {
                TextState = { FontSize = 24, FontStyle = FontStyles.Bold }
            };
            page.Paragraphs.Add(title);

            // Uses the report's start time, the same instant used for the timestamp in the file
            // name.
            var date = new TextFragment($"As Of: {start:MM/dd/yyyy HH:mm:ss}")
            {
                TextState = { FontSize = 12, FontStyle = FontStyles.Italic },
                Margin = new MarginInfo(0, 0, 0, 10)
            };
            page.Paragraphs.Add(date);
        }

        /// <summary>
        /// Path gate shared by every report. It returns false, with an error on result, when
        /// reportPath or the template is null or empty, or when the file exists and overwrite is
        /// false. fullReportPath and overwriteNeeded are always assigned, and are empty and false
        /// on the early exits.
        /// </summary>
        private static bool GenerateAndValidateReportPath(string reportPath, string reportFileNameTemplate,
            string reportMethodName, DateTime timestamp, BaseResult result, bool fileNameContainsTimestamp, bool overwrite, out string fullReportPath, out bool overwriteNeeded)
        {
            fullReportPath = string.Empty;
            overwriteNeeded = false;
            if (string.IsNullOrEmpty(reportPath))
            {
                string strMessage = "ReportWrangler." + reportMethodName +
                                          "(). The 'reportPath' parameter cannot be null or empty.";
                var argNullEx = new ArgumentNullException(nameof(reportPath), strMessage);
                Log.Error("Exception: {0}", argNullEx.ToLogMessage());
                result.AddError(new ErrorData { Description = strMessage, Exception = argNullEx });
                result.Success = false;
                return false;
            }
            if (string.IsNullOrEmpty(reportFileNameTemplate))
            {
                string strMessage = "ReportWrangler." + reportMethodName +
                                          "(). The 'reportFileNameTemplate' parameter cannot be null or empty.";
                var argNullEx = new ArgumentNullException(nameof(reportFileNameTemplate), strMessage);
                Log.Error("Exception: {0}", argNullEx.ToLogMessage());
                result.AddError(new ErrorData { Description = strMessage, Exception = argNullEx });
                result.Success = false;
                return false;
            }

            // With fileNameContainsTimestamp the template is a composite format whose argument 0
            // is the timestamp; e.g. "Sel_{0:HHmmss}" at 09:30:15 becomes "Sel_093015". Otherwise
            // the template is used verbatim, braces included.
            var reportFileName = fileNameContainsTimestamp ? string.Format(reportFileNameTemplate, timestamp) : reportFileNameTemplate;

            fullReportPath = Path.Combine(reportPath, reportFileName);

            var fileExists = ApiUtilities.FileExists(fullReportPath);
            // overwriteNeeded is true only when overwriting was allowed and a file is actually
            // present, so the result can tell a replaced report from a new one.
            overwriteNeeded = overwrite && fileExists;

            // With overwrite set, the path is accepted whether or not the file exists.
            if (overwrite)
            {
                return true;
            }

            if (!fileExists)
            {
                return true;
            }

            var logMessage = "ReportWrangler." + reportMethodName + "(). Report file '" + fullReportPath +
                             "' already exists, and the parameter 'overwrite' is false.";
            Log.Error(logMessage);
            // The existing-file case records the path as InputFile and a plain Exception, unlike
            // the argument errors above.
            result.AddError(new ErrorData { Description = logMessage, InputFile = fullReportPath, Exception = new Exception("Could not overwrite existing report at: " + fullReportPath + ".") });
            result.Success = false;
            return false;
        }

        /// <summary>
        /// Builds one SourceSelectionFiletypeData per filetype and passes it to the summary through
        /// AddFiletypeData. MinDate and MaxDate start at the opposite extremes so the first real
        /// creation time replaces them.
        /// </summary>
        private static SourceSelectionSummaryData GenerateReportData(IDictionary<Filetype, IList<IFileData>> files)
        {
            var summaryData = new SourceSelectionSummaryData();

            foreach (var filetype in files.Keys)
            {
                var fileData = files[filetype];
                var data = new SourceSelectionFiletypeData
                {
                    FileCount = fileData.Count, 
                    TotalSize = fileData.Sum(p => p.Size), 
                    MinDate = DateTime.MaxValue, 
                    MaxDate = DateTime.MinValue
                };
                foreach (var file in fileData)
                {
                    // Creation times equal to DateTime.MinValue are skipped only for the oldest
                    // date; they cannot raise MaxDate anyway, since MaxDate starts at
                    // DateTime.MinValue.
                    if ((file.CreationTime < data.MinDate) && (file.CreationTime != DateTime.MinValue))
                    {
                        data.MinDate = file.CreationTime;
                    }
                    if (file.CreationTime > data.MaxDate)
                    {
                        data.MaxDate = file.CreationTime;
                    }
                }
                summaryData.AddFiletypeData(filetype, data);
            }

            return summaryData;
        }

        /// <summary>
        /// A zero value maps to white instead of black. Otherwise the top, middle and low bytes
        /// become red, green and blue; e.g. 0x80FF00 gives red 128, green 255, blue 0.
        /// </summary>
        private static Color GetColorFromValue(int colorValue)
        {
            if (colorValue == 0)
            {
                return Color.White;
            }

            // Colors are encoded as a 3-byte Integer using Hex Values ( <red><green><blue> )
            // e.g. #FF0000 = <FF><00><00> is RED,    #00FF00 = <00> <FF> <00> is GREEN,     #0000FF = <00> <00> <FF> is BLUE
            var position = 0;
            byte red = (byte)((colorValue & 0xFF0000) >> (position + 16));
            position = 8;
            byte green = (byte)((colorValue & 0xFF00) >> (position));
            position = 0;
            byte blue = (byte)((colorValue & 0xFF) >> (position));

            return Color.FromArgb(red, green, blue);
        }

        /// <summary>
        /// Resolves IPstWrangler through a service provider built fresh on each call; the provider
        /// is not kept afterwards.
        /// </summary>
        private static IPstWrangler GetPstWrangler()
        {
            var serviceProvider = GetServiceProvider();

            return serviceProvider.GetService<IPstWrangler>();
        }

        private static IServiceProvider GetServiceProvider()
        {
            return new ServiceCollection()
                .AddSingleton<IPstWrangler, PstWrangler>().BuildServiceProvider();
        }

        /// <summary>
        /// The license stream is disposed as soon as SetLicense returns.
        /// </summary>
        private static void InitializeAsposeLicenses()
        {
            using (var stream = GetAsposeLicenseStream())
            {
                var license = new Aspose.Pdf.License();
                license.SetLicense(stream);
            }
        }

        /// <summary>
        /// Writes CSV lines under headerLine. Up to MaxCsvReportLineCount data lines go to one file
        /// named from the template; more are split into numbered files, each with its own header.
        /// Errors are added to result and nothing is thrown.
        /// </summary>
        private static void OutputCsvReport(List<string> reportLines, string headerLine, CreateReportResult result, 
            string reportPath, string reportFileNameTemplate, string reportMethodName, bool fileNameContainsTimestamp, bool overwrite, DateTime start)
        {
            var numReportDataLines = reportLines.Count;

            // Example: 2,500,000 lines make three files holding 1,000,000, 1,000,000 and 500,000
            // data lines, with the suffixes _001, _002 and _003.
            if (numReportDataLines > MaxCsvReportLineCount)
            {
                var fileNumber = 1;
                var lineCounter = 0;
                do
                {
                    // numReportDataLines holds the lines not yet written, so the last chunk takes
                    // just the remainder.
                    var numReportLines = Math.Min(numReportDataLines, MaxCsvReportLineCount);
                    // GetRange copies the slice, so inserting the header does not shift the
                    // caller's list or lineCounter.
                    var reportLinesSubset = reportLines.GetRange(lineCounter, numReportLines);
                    reportLinesSubset.Insert(0, headerLine);

                    // The suffix goes in front of the extension: "Report.csv" becomes
                    // "Report_001.csv", and a template with no extension just gets "_001"
                    // appended.
                    var fileExtension = Path.GetExtension(reportFileNameTemplate);
                    var index = string.IsNullOrEmpty(fileExtension) ? -1 : reportFileNameTemplate.IndexOf(fileExtension);
                    var reportFileName = (index == -1)
                        ? string.Format("{0}_{1:000}{2}", reportFileNameTemplate, fileNumber, fileExtension)
                        : string.Format("{0}_{1:000}{2}", reportFileNameTemplate.Substring(0, index), fileNumber, fileExtension);

                    string fullReportPath;
                    bool overwriteNeeded;
                    // Each part file goes through the same path and overwrite checks. A part that
                    // fails them is skipped and logged, and the loop still moves on to the next
                    // part.
                    if (GenerateAndValidateReportPath(reportPath, reportFileName, reportMethodName, start,
                        result, fileNameContainsTimestamp, overwrite, out fullReportPath, out overwriteNeeded))
                    {
                        try
                        {
                            // The extension test runs on the generated name, after any timestamp
                            // formatting of the part file name.
                            if (!fullReportPath.EndsWith(ApiUtilities.CsvReportFileExtension, StringComparison.OrdinalIgnoreCase))
                            {
                                string strMessage = "ReportWrangler." + reportMethodName + "(). The file name in the generated report path '" + fullReportPath +
                                                          "' does not have the correct extension.";
                                var ffEx = new FileFormatException(strMessage, fullReportPath);
                                Log.Error("Exception: {0}", ffEx.ToLogMessage());
                                result.AddError(new ErrorData { Description = strMessage, Exception = ffEx, InputFile = fullReportPath });
                                result.Success = false;
                                // Returning here ends the whole method, so no later parts are
                                // written once one part has a wrong extension.
                                return;
                            }

                            WriteDataToFile(reportLinesSubset, fullReportPath, overwriteNeeded, result);
                        }
                        catch (Exception ex)
                        {
                            string strMessage = "ReportWrangler." + reportMethodName +
                                                      "(). Exception thrown while generating report '" + fullReportPath +
                                                      "'. Stack trace: " + ex.StackTrace + ". ";
                            Log.Error(strMessage + ex.ToLogMessage());
                            result.AddError(new ErrorData { Description = strMessage, InputFile = fullReportPath, Exception = ex });
                        }
                    }
                    else
                    {
                        Log.Info("The report file '" + fullReportPath + "' will not be created.");
                    }
                    // The counters advance even when a part was skipped, so each part number stays
                    // tied to its line range.
                    fileNumber++;
                    lineCounter = lineCounter + MaxCsvReportLineCount;
                    numReportDataLines = numReportDataLines - MaxCsvReportLineCount;
                } while (numReportDataLines > 0);
                return;
            }

            // The single-file path inserts the header directly into the list passed in, and that
            // list is then written as-is.
            reportLines.Insert(0, headerLine);

            string fullFileReportPath;
            bool overwriteFileNeeded;
            if (GenerateAndValidateReportPath(reportPath, reportFileNameTemplate, reportMethodName, start,
                result, fileNameContainsTimestamp, overwrite, out fullFileReportPath, out overwriteFileNeeded))
            {
                try
                {
                    if (!fullFileReportPath.EndsWith(ApiUtilities.CsvReportFileExtension, StringComparison.OrdinalIgnoreCase))
                    {
                        string strMessage = "ReportWrangler." + reportMethodName + "(). The file name in the generated report path '" + fullFileReportPath +
                                                  "' does not have the correct extension.";
                        var ffEx = new FileFormatException(strMessage, fullFileReportPath);
                        Log.Error("Exception: {0}", ffEx.ToLogMessage());
                        result.AddError(new ErrorData { Description = strMessage, Exception = ffEx, InputFile = fullFileReportPath });
                        result.Success = false;
                        return;
                    }

                    WriteDataToFile(reportLines, fullFileReportPath, overwriteFileNeeded, result);

                }
                catch (Exception ex)
                {
                    var strMessage = "ReportWrangler.OutputCsvReport(). Exception thrown while generating report '" + fullFileReportPath +
                                     "'. Stack trace: " + ex.StackTrace + ". ";
                    Log.Error(strMessage + ex.ToLogMessage());
                    result.AddError(new ErrorData { Description = strMessage, InputFile = fullFileReportPath, Exception = ex });
                }
            }
            else
            {
                Log.Info("The report file '" + fullFileReportPath + "' will not be created.");
            }
        }

        /// <summary>
        /// Called after a file is written: reads its length from disk and adds the path, size and
        /// overwrite flag to result, then logs them.
        /// </summary>
        private static void UpdateLogAndResults(string fullReportPath, bool overwriteNeeded, CreateReportResult result)
        {
            var reportFileInfo = new FileInfo(fullReportPath);
            var fileSize = reportFileInfo.Length;
            result.AddReportData(fullReportPath, fileSize, overwriteNeeded);

            if (overwriteNeeded)
            {
                Log.Info("Existing file was overwritten.");
            }
            Log.Info("File Size: {0:n0} bytes.", fileSize);
            Log.Info("Full File Path: '{0}'.", fullReportPath);
        }

        /// <summary>
        /// File.WriteAllLines creates or replaces the file, so the overwrite decision must already
        /// have been made by GenerateAndValidateReportPath before this is called.
        /// </summary>
        private static void WriteDataToFile(IEnumerable<string> reportData, string fullReportPath, bool overwriteNeeded, CreateReportResult result)
        {
            File.WriteAllLines(fullReportPath, reportData);

            UpdateLogAndResults(fullReportPath, overwriteNeeded, result);
        }
    }
}
