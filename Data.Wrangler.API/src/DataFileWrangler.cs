using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Aspose.Zip;
using Aspose.Zip.Saving;
using Data.Wrangler.API.Common;
using Data.Wrangler.API.DataObjects;
using Data.Wrangler.API.Exceptions;
using Data.Wrangler.API.Interfaces;
using Data.Wrangler.API.Interfaces.DataObjects;
using Data.Wrangler.API.Results;
using VELMELIA.Logging;
using Newtonsoft.Json;

namespace Data.Wrangler.API
{
    /// <summary>
    /// Reads and writes filter templates as plain JSON, and run data files as zip archives that
    /// hold one JSON entry. Public methods report failures through the returned result's errors and
    /// Success flag rather than by throwing.
    /// </summary>
    public class DataFileWrangler : IDataFileWrangler
    {
        /// <summary>
        /// Name of the single entry inside a run data zip. Save writes this name and retrieve
        /// rejects any other, so changing it makes earlier run data files unreadable.
        /// </summary>
        private const string LastRunTemplateContentsFileName = "ProcessedFileData.json";

        /// <summary>
        ///     Merges file data from Data Wrangler Run Data Files. Since the data is from previous runs
        ///     of the Data Wrangler, this assumes that each file that has been processed (a distinct file
        ///     with a distinct last modified date) should be processed again.
        ///
        ///     The <paramref name="processedFileData" /> parameter can merge data that was already
        ///     processed into the data from previous run data files.
        /// </summary>
        /// <param name="previousRunDataFilePaths">The collection of previous run data files to merge.</param>
        /// <param name="processedFileData">
        ///     (OPTIONAL) A previously retrieved dictionary of processed file data to merge into the
        ///     previous run data.
        /// </param>
        /// <returns>A merged dictionary of file data.</returns>
        /// <exception cref="ArgumentNullException">Thrown if a file path is empty or has no file name.</exception>
        /// <exception cref="FileNotFoundException">Thrown if a file path in the collection does not exist.</exception>
        /// <exception cref="NotSupportedException">Thrown if the file path contains a wildcard directory or file name.</exception>
        /// <exception cref="InvalidOperationException">Thrown if the current user does not have permission to access the directory.</exception>
        /// <exception cref="UnauthorizedAccessException">Thrown if the directory is read-only.</exception>
        /// <exception cref="PathTooLongException">Thrown if the path and file name together are too long.</exception>
        /// <exception cref="ArgumentException">Thrown if the file path contains invalid characters.</exception>
        public IDictionary<string, DateTime> MergePreviousProcessedFileData(
            IEnumerable<string> previousRunDataFilePaths, IDictionary<string, DateTime> processedFileData = null)
        {
            // Files that fail to load are skipped without notice here. Their errors are only
            // logged, and the merge goes ahead with whatever loaded.
            var previousRunDataList = new List<IRunData>();

            //Retrieve the data from the previous run data files
            foreach (var filePath in previousRunDataFilePaths)
            {
                // Each path gets the full validation. A null or empty path, a missing file or a
                // wrong extension is skipped and does not throw.
                var result = RetrieveRunDataFileContents(filePath);
                if (result.Success)
                    previousRunDataList.Add(result.RunData);
            }

            // A null path collection throws NullReferenceException at the foreach above before
            // this call is reached.
            return MergePreviousProcessedFileData(previousRunDataList, processedFileData);
        }

        /// <summary>
        ///     Merges file data from Data Wrangler Run Data Files. Since the data is from previous runs
        ///     of the Data Wrangler, this assumes that each file that has been processed (a distinct file
        ///     with a distinct last modified date) should be processed again.
        ///
        ///     The <paramref name="processedFileData" /> parameter can merge data that was already
        ///     processed into the data from previous run data files.
        /// </summary>
        /// <param name="previousRunDataList">The collection of the data from multiple previous run data files.</param>
        /// <param name="processedFileData">
        ///     (OPTIONAL) A previously retrieved dictionary of processed file data to merge into the
        ///     previous run data.
        /// </param>
        /// <returns>A merged dictionary of file data.</returns>
        public IDictionary<string, DateTime> MergePreviousProcessedFileData(
            IEnumerable<IRunData> previousRunDataList, IDictionary<string, DateTime> processedFileData = null)
        {
            // The caller's dictionary is copied and never changed. The copy uses the default
            // comparer, so keys that differ only in case stay separate entries even when the
            // source dictionary ignored case.
            var outputDictionary = processedFileData ==
                                   null
                ? new Dictionary<string, DateTime>()
                : new Dictionary<string, DateTime>(processedFileData);

            // The list and each item's ProcessedFiles must be non-null. A null list or entry
            // throws.
            foreach (var previousData in previousRunDataList)
            {
                var previousProcessed = previousData.ProcessedFiles;
                // For each file path, the latest date wins across the optional seed and every run.
                // For example, a seed of a.txt at 5 Jan and runs holding a.txt at 3 Jan and 7 Jan
                // give a.txt at 7 Jan. Input order does not matter.
                foreach (var key in previousProcessed.Keys)
                    if (!outputDictionary.ContainsKey(key))
                    {
                        // A path seen for the first time is taken as is, whatever its date.
                        outputDictionary.Add(key, previousProcessed[key]);
                    }
                    else if (previousProcessed[key] > outputDictionary[key])
                    {
                        //If the key exists and the 
                        //  previous processed data is more recent, 
                        //  set the processed data to that.
                        outputDictionary[key] = previousProcessed[key];
                    }
            }

            // This can be empty when there are no runs and no seed. The caller gets a new
            // dictionary each time.
            return outputDictionary;
        }

        /// <summary>
        ///     Retrieves Data Wrangler Template Data from a Data Wrangler Filter Template.
        /// </summary>
        /// <param name="filePath">
        ///     The file path of a Data Wrangler Filter Template to retrieve the template data from, which must exist as a file,
        ///     and must end in ApiUtilities.DataWranglerFilterTemplateFileExtension.
        /// </param>
        /// <returns>A RetrieveFilterTemplateResult containing the template data from a Data Wrangler Filter Template.</returns>
        /// <exception cref="ArgumentNullException">Thrown if a file path is empty or has no file name.</exception>
        /// <exception cref="FileNotFoundException">Thrown if a file path in the collection does not exist.</exception>
        /// <exception cref="NotSupportedException">Thrown if the file path contains a wildcard directory or file name.</exception>
        /// <exception cref="InvalidOperationException">Thrown if the current user does not have permission to access the directory.</exception>
        /// <exception cref="UnauthorizedAccessException">Thrown if the directory is read-only.</exception>
        /// <exception cref="PathTooLongException">Thrown if the path and file name together are too long.</exception>
        /// <exception cref="ArgumentException">Thrown if the file path contains invalid characters.</exception>
        public RetrieveFilterTemplateResult RetrieveFilterTemplateFileContents(string filePath)
        {
            // DateTime.Now is local time, so the elapsed time can be off across a clock or DST
            // change.
            var startTime = DateTime.Now;
            var returnResult = new RetrieveFilterTemplateResult();

            // Every early return below sets Success itself and leaves ElapsedTime unset. Only the
            // paths that reach the end of the method record a duration.
            if (string.IsNullOrEmpty(filePath))
            {
                var ex = new ArgumentNullException(nameof(filePath),
                    $@"{nameof(DataFileWrangler)}.{nameof(RetrieveFilterTemplateFileContents)}(). The '{nameof(filePath)
                    }' parameter cannot be null or empty.");
                Log.Error("Exception: {0}", ex.ToLogMessage());

                returnResult.AddError(new ErrorData
                {
                    Description = $@"{nameof(DataFileWrangler)}.{nameof(RetrieveFilterTemplateFileContents)
                    }(). The '{nameof(filePath)}' parameter cannot be null or empty.",
                    Exception = ex
                });
                returnResult.Success = false;
                return returnResult;
            }

            // Existence is checked before the directory and extension tests. A missing path is
            // therefore reported as not found even when its extension is also wrong.
            if (!ApiUtilities.FileExists(filePath))
            {
                var message = $@"{nameof(DataFileWrangler)}.{nameof(RetrieveFilterTemplateFileContents)
                }(). The file path in the '{nameof(filePath)}' parameter '{filePath}' does not exist.";
                var ex = new FileNotFoundException(message, filePath);
                Log.Error("Exception: {0}", ex.ToLogMessage());

                returnResult.AddError(new ErrorData
                {
                    Description = message,
                    Exception = ex,
                    InputFile = filePath
                });
                returnResult.Success = false;
                return returnResult;
            }

            // This catches a directory path that passed the existence check. The shown code
            // suggests FileExists can accept a directory, and this rejects it.
            if ((new FileInfo(filePath).Attributes & FileAttributes.Directory) == FileAttributes.Directory)
            {
                var message = $@"{nameof(DataFileWrangler)}.{nameof(RetrieveFilterTemplateFileContents)
                }(). The file path in the '{nameof(filePath)}' parameter ('{filePath}') does not contain a file name.";
                var ex = new FileNotFoundException(message, filePath);
                Log.Error("Exception: {0}", ex.ToLogMessage());

                returnResult.AddError(new ErrorData
                {
                    Description = message,
                    Exception = ex,
                    InputFile = filePath
                });
                returnResult.Success = false;
                return returnResult;
            }

            // The extension match ignores case, so ".JSON"-style variants of the configured
            // extension are accepted.
            if (!filePath.EndsWith(ApiUtilities.DataWranglerFilterTemplateFileExtension,
                StringComparison.OrdinalIgnoreCase))
            {
                var message = $@"{nameof(DataFileWrangler)}.{nameof(RetrieveFilterTemplateFileContents)
                }(). The file name in the '{nameof(filePath)
                }' parameter ('{filePath}') does not have the correct extension for a Data Wrangler Filter Template file.";
                // FileFormatException is used here to carry the path. Callers read it from
                // ErrorData, not from a throw.
                var ex = new FileFormatException(message, filePath);
                Log.Error("Exception: {0}", ex.ToLogMessage());

                returnResult.AddError(new ErrorData
                {
                    Description = message,
                    Exception = ex,
                    InputFile = filePath
                });
                returnResult.Success = false;
                return returnResult;
            }

            // The outer catch covers read failures such as access denied or a locked file. The
            // inner catch covers only JSON parsing, so the two get different messages.
            try
            {
                //Load the file
                var data = File.ReadAllText(filePath);
                // A file with whitespace only is not empty here. It goes on to deserialization,
                // which can return null without adding an error.
                if (string.IsNullOrEmpty(data))
                {
                    var message = $@"{nameof(DataFileWrangler)}.{nameof(RetrieveFilterTemplateFileContents)
                    }(). The Data Wrangler Filter Template file '{filePath}' is empty.";
                    var ex = new ArgumentNullException(message);
                    Log.Error("Exception: {0}", ex.ToLogMessage());
                    returnResult.AddError(new ErrorData
                    {
                        Description = message,
                        Exception = ex,
                        InputFile = filePath
                    });
                    returnResult.Success = false;
                    return returnResult;
                }

                try
                {
                    // JSON that is valid but holds the wrong shape can still succeed with default
                    // or null members. Only malformed JSON reaches the catch.
                    var templateData = JsonConvert.DeserializeObject<FilterTemplateData>(data);
                    returnResult.FilterTemplateData = templateData;
                    Log.Info(
                        $@"{nameof(DataFileWrangler)}.{
                            nameof(RetrieveFilterTemplateFileContents)
                        }(). Data from file '{{0}}' successfully retrieved.", filePath);
                }
                catch (Exception ex)
                {
                    var message = $@"{nameof(DataFileWrangler)}.{nameof(RetrieveFilterTemplateFileContents)
                    }(). Could not parse the Data Wrangler Filter Template file at '{filePath}'.";
                    Log.Error("{0} Exception: {1}", message, ex.ToLogMessage());
                    returnResult.AddError(new ErrorData
                    {
                        Description = message,
                        Exception = ex,
                        InputFile = filePath
                    });
                }
            }
            catch (Exception ex)
            {
                var message = $@"{nameof(DataFileWrangler)}.{nameof(RetrieveFilterTemplateFileContents)
                }(). Could not read the Data Wrangler Filter Template file at '{filePath}'.";
                Log.Error("{0} Exception: {1}", message, ex.ToLogMessage());
                returnResult.AddError(new ErrorData
                {
                    Description = message,
                    Exception = ex,
                    InputFile = filePath
                });
            }

            // This runs only after the try blocks. Success comes from the errors collected, so a
            // parse error recorded above turns into a failed result here.
            returnResult.SetSuccessBasedOnErrors();
            var elapTime = DateTime.Now - startTime;
            returnResult.ElapsedTime = elapTime;
            // The failure message leaves out the path, which is logged in the earlier error entry.
            Log.Info(returnResult.Success
                ? $@"{nameof(DataFileWrangler)}.{nameof(RetrieveFilterTemplateFileContents)
                }(). Completed retrieval from '{filePath}' in {elapTime}."
                : $@"{nameof(DataFileWrangler)}.{
                    nameof(RetrieveFilterTemplateFileContents)
                }(). Completed without successful retrieval in {elapTime}.");
            return returnResult;
        }


        /// <summary>
        ///     Retrieves Data Wrangler Run Data from a Data Wrangler Run Data File.
        /// </summary>
        /// <param name="filePath">
        ///     The file path of a Data Wrangler Run Data File to retrieve the
        ///     run data from, which must exist as a file, and must end in ApiUtilities.DataWranglerRunDataFileExtension.
        /// </param>
        /// <returns>A RetrieveRunDataFileResult containing the run data from a Data Wrangler Run Data File.</returns>
        /// <exception cref="ArgumentNullException">Thrown if a file path is empty or has no file name.</exception>
        /// <exception cref="FileNotFoundException">Thrown if a file path in the collection does not exist.</exception>
        /// <exception cref="NotSupportedException">Thrown if the file path contains a wildcard directory or file name.</exception>
        /// <exception cref="InvalidOperationException">Thrown if the current user does not have permission to access the directory.</exception>
        /// <exception cref="UnauthorizedAccessException">Thrown if the directory is read-only.</exception>
        /// <exception cref="PathTooLongException">Thrown if the path and file name together are too long.</exception>
        /// <exception cref="ArgumentException">Thrown if the file path contains invalid characters.</exception>
        public RetrieveRunDataFileResult RetrieveRunDataFileContents(string filePath)
        {
            // Validation order and result handling match RetrieveFilterTemplateFileContents. The
            // differences are the zip container and the checks on the deserialized content.
            var startTime = DateTime.Now;
            var returnResult = new RetrieveRunDataFileResult();

            if (string.IsNullOrEmpty(filePath))
            {
                var ex = new ArgumentNullException(nameof(filePath),
                    $@"{nameof(DataFileWrangler)}.{nameof(RetrieveRunDataFileContents)}(). The '{nameof(filePath)
                    }' parameter cannot be null or empty.");
                Log.Error("Exception: {0}", ex.ToLogMessage());

                returnResult.AddError(new ErrorData
                {
                    Description = $@"{nameof(DataFileWrangler)}.{nameof(RetrieveRunDataFileContents)
                    }(). The '{nameof(filePath)}' parameter cannot be null or empty.",
                    Exception = ex
                });
                returnResult.Success = false;
                return returnResult;
            }

            // A missing file is reported before the extension check, the same as for templates.
            if (!ApiUtilities.FileExists(filePath))
            {
                var message = $@"{nameof(DataFileWrangler)}.{nameof(RetrieveRunDataFileContents)
                }(). The file path in the '{nameof(filePath)}' parameter ('{filePath}') does not exist.";
                var ex = new FileNotFoundException(message, filePath);
                Log.Error("Exception: {0}", ex.ToLogMessage());

                returnResult.AddError(new ErrorData
                {
                    Description = message,
                    Exception = ex,
                    InputFile = filePath
                });
                returnResult.Success = false;
                return returnResult;
            }

            if ((new FileInfo(filePath).Attributes & FileAttributes.Directory) == FileAttributes.Directory)
            {
                var message = $@"{nameof(DataFileWrangler)}.{nameof(RetrieveRunDataFileContents)
                }(). The path in the '{nameof(filePath)}' parameter ('{filePath}') does not contain a file name.";
                var ex = new FileNotFoundException(message, filePath);
                Log.Error("Exception: {0}", ex.ToLogMessage());

                returnResult.AddError(new ErrorData
                {
                    Description = message,
                    Exception = ex,
                    InputFile = filePath
                });
                returnResult.Success = false;
                return returnResult;
            }

            // This extension is separate from the template extension. A template path passed here
            // fails this check.
            if (!filePath.EndsWith(ApiUtilities.DataWranglerRunDataFileExtension, StringComparison.OrdinalIgnoreCase))
            {
                var message = $@"{nameof(DataFileWrangler)}.{nameof(RetrieveRunDataFileContents)
                }(). The file name in the '{nameof(filePath)
                }' parameter ('{filePath}') does not have the correct extension for a Data Wrangler Run Data file.";
                var ex = new FileFormatException(message, filePath);
                Log.Error("Exception: {0}", ex.ToLogMessage());

                returnResult.AddError(new ErrorData
                {
                    Description = message,
                    Exception = ex,
                    InputFile = filePath
                });
                returnResult.Success = false;
                return returnResult;
            }

            try
            {
                // Anything that is not a readable archive throws from this constructor. The outer
                // catch reports it as "Could not process".
                using (var archive = new Archive(filePath))
                {
                    //Fail unless the archive holds exactly one file.
                    if (archive.Entries.Count != 1)
                    {
                        var message = $@"{nameof(DataFileWrangler)}.{nameof(RetrieveRunDataFileContents)
                        }(). The Data Wrangler Run Data file ('{filePath
                        }') does not contain the expected contents, and cannot be processed.";
                        var ex = new FormatException(message);
                        Log.Error("Exception: {0}", ex.ToLogMessage());
                        returnResult.AddError(new ErrorData
                        {
                            Description = message,
                            Exception = ex,
                            InputFile = filePath
                        });
                        returnResult.Success = false;
                        return returnResult;
                    }

                    // The entry count was checked above, so index 0 is the only entry.
                    var runDataFile = archive.Entries[0];

                    //Fail if the file does not match the expected file name.
                    if (runDataFile.Name != LastRunTemplateContentsFileName)
                    {
                        var message = $@"{nameof(DataFileWrangler)}.{nameof(RetrieveRunDataFileContents)
                        }(). The Data Wrangler Run Data file ('{filePath
                        }') does not contain the expected contents, and cannot be processed.";
                        var ex = new FormatException(message);
                        Log.Error("Exception: {0}", ex.ToLogMessage());
                        returnResult.AddError(new ErrorData
                        {
                            Description = message,
                            Exception = ex,
                            InputFile = filePath
                        });
                        returnResult.Success = false;
                        return returnResult;
                    }

                    // The entry is buffered in memory first and then decoded as UTF-8, the
                    // encoding SaveRunDataFile writes with.
                    using (var ms = new MemoryStream())
                    {
                        //Read the file and copy it to memory.
                        runDataFile.Open().CopyTo(ms);
                        // The position goes back to 0 so the reader starts at the beginning of the
                        // copied bytes. Without this ReadToEnd returns an empty string.
                        ms.Position = 0;

                        // Disposing the reader also disposes the MemoryStream. The outer using
                        // then disposes it a second time, which MemoryStream allows.
                        using (var sr = new StreamReader(ms, Encoding.UTF8))
                        {
                            var data = sr.ReadToEnd();

                            if (string.IsNullOrEmpty(data))
                            {
                                var message = $@"{nameof(DataFileWrangler)}.{
                                    nameof(RetrieveRunDataFileContents)
                                }(). The Data Wrangler Run Data file ('{
                                    filePath
                                }') is empty.";
                                var ex = new ArgumentNullException(message);
                                Log.Error("Exception: {0}", ex.ToLogMessage());
                                returnResult.AddError(new ErrorData
                                {
                                    Description = message,
                                    Exception = ex,
                                    InputFile = filePath
                                });
                                returnResult.Success = false;
                                return returnResult;
                            }

                            // A JSON literal null gives null here. The CreatedDate access below
                            // then throws, and the outer catch reports it as a processing failure.
                            returnResult.RunData = JsonConvert.DeserializeObject<RunData>(data);
                        }
                    }

                    // A default CreatedDate marks a missing or unset date in the JSON, because a
                    // real save never writes DateTime.MinValue from a past run.
                    if (returnResult.RunData.CreatedDate == DateTime.MinValue)
                    {
                        var message = $@"{nameof(DataFileWrangler)}.{
                            nameof(RetrieveRunDataFileContents)
                        }(). The CreatedDate value in the Data Wrangler Run Data file ('{
                            filePath
                        }') was not valid. The data could not be retrieved.";
                        var ex = new FormatException(message);
                        Log.Error("Exception: {0}", ex.ToLogMessage());
                        returnResult.AddError(new ErrorData
                        {
                            Description = message,
                            Exception = ex,
                            InputFile = filePath
                        });
                        returnResult.Success = false;
                        return returnResult;
                    }

                    // A run with no processed files is refused. SaveRunDataFile never writes one,
                    // so an empty list means the file did not come from it. A null ProcessedFiles
                    // throws here and the outer catch handles it.
                    if (!returnResult.RunData.ProcessedFiles.Any())
                    {
                        var message = $@"{nameof(DataFileWrangler)}.{
                            nameof(RetrieveRunDataFileContents)
                        }(). The Data Wrangler Run Data file ('{
                            filePath
                        }') did not contain any file information from a previous run to retrieve.";
                        var ex = new ArgumentException(message);
                        Log.Error("Exception: {0}", ex.ToLogMessage());
                        returnResult.AddError(new ErrorData
                        {
                            Description = message,
                            Exception = ex,
                            InputFile = filePath
                        });
                        returnResult.Success = false;
                        return returnResult;
                    }

                    Log.Info(
                        $@"{nameof(DataFileWrangler)}.{nameof(RetrieveRunDataFileContents)
                        }(). Data from file '{{0}}' successfully retrieved.", filePath);
                }
            }
            catch (Exception ex)
            {
                // The try covers the archive, the stream copy and deserialization, so any failure
                // in them becomes one error entry.
                var message = $@"{nameof(DataFileWrangler)}.{nameof(RetrieveRunDataFileContents)
                }(). Could not process the Data Wrangler Run Data file at '{filePath}'.";
                Log.Error("{0} Exception: {1}", message, ex.ToLogMessage());
                returnResult.AddError(new ErrorData
                {
                    Description = message,
                    Exception = ex,
                    InputFile = filePath
                });
            }

            // Early returns inside the using blocks dispose the archive and streams before they
            // return.
            returnResult.SetSuccessBasedOnErrors();
            var elapTime = DateTime.Now - startTime;
            returnResult.ElapsedTime = elapTime;
            Log.Info(returnResult.Success
                ? $@"{nameof(DataFileWrangler)}.{nameof(RetrieveRunDataFileContents)
                }(). Completed retrieval from '{filePath}' in {elapTime}."
                : $@"{nameof(DataFileWrangler)}.{
                    nameof(RetrieveRunDataFileContents)
                }(). Completed without successful retrieval in {elapTime}.");
            return returnResult;
        }


        /// <summary>
        ///     Save Data Wrangler template data to a file.
        /// </summary>
        /// <param name="templateData">The template data to save.</param>
        /// <param name="filePath">
        ///     The file path to save the data to. This must end in
        ///     ApiUtilities.DataWranglerFilterTemplateFileExtension.
        /// </param>
        /// <param name="overwrite">If true, an existing file can be overwritten, false if it cannot.</param>
        /// <returns>A SaveDataFileResult with metadata about the completed save operation.</returns>
        /// <exception cref="ArgumentNullException">
        ///     Thrown if the file path is null or empty, if the template
        ///     data is null.
        /// </exception>
        /// <exception cref="ArgumentException">
        ///     Thrown if the file path has invalid characters, if the file name has invalid
        ///     characters for a Windows file name, if the path is empty or has no file name.
        /// </exception>
        /// <exception cref="InvalidOperationException">Thrown if the file already exists and 'overwrite' is false.</exception>
        /// <exception cref="PathTooLongException">Thrown if the file path and file name together are too long.</exception>
        /// <exception cref="DirectoryNotFoundException">Thrown if the path is invalid, e.g. a network path that does not exist.</exception>
        /// <exception cref="UnauthorizedAccessException">Thrown if the file path and file name are read-only.</exception>
        /// <exception cref="NotSupportedException">
        ///     Thrown if the file path or file name contains wildcard character, or is in an
        ///     incorrect format.
        /// </exception>
        public SaveDataFileResult SaveFilterTemplateFile(IFilterTemplateData templateData, string filePath,
            bool overwrite)
        {
            // Checks run from cheap path tests to data tests. The first failure returns at once,
            // so only one error is reported even when several apply.
            var startTime = DateTime.Now;
            var returnResult = new SaveDataFileResult();

            if (string.IsNullOrEmpty(filePath))
            {
                var ex = new ArgumentNullException(nameof(filePath),
                    $@"{nameof(DataFileWrangler)}.{nameof(SaveFilterTemplateFile)
                    }(). The '{nameof(filePath)}' parameter cannot be null or empty.");
                Log.Error("Exception: {0}", ex.ToLogMessage());

                returnResult.AddError(new ErrorData
                {
                    Description = $@"{nameof(DataFileWrangler)}.{nameof(SaveFilterTemplateFile)
                    }(). The '{nameof(filePath)}' parameter cannot be null or empty.",
                    Exception = ex
                });
                returnResult.Success = false;
                return returnResult;
            }

            // Path.GetDirectoryName returns an empty string for a bare file name, so a path with
            // no directory part depends on how DirectoryExists treats an empty string.
            if (!ApiUtilities.DirectoryExists(Path.GetDirectoryName(filePath)))
            {
                var message = $@"{nameof(DataFileWrangler)}.{nameof(SaveFilterTemplateFile)
                }(). The directory path in the '{nameof(filePath)}' parameter ('{filePath}') does not exist.";
                var ex = new ArgumentException(message, filePath);
                Log.Error("Exception: {0}", ex.ToLogMessage());

                returnResult.AddError(new ErrorData
                {
                    Description = message,
                    Exception = ex,
                    InputFile = filePath
                });
                returnResult.Success = false;
                return returnResult;
            }

            // The validity check covers only the last path segment. Directory-part characters are
            // left to the directory check above.
            if (!ApiUtilities.IsValidFileName(Path.GetFileName(filePath)))
            {
                var message = $@"{nameof(DataFileWrangler)}.{nameof(SaveFilterTemplateFile)
                }(). The file name in the '{nameof(filePath)
                }' parameter ('{filePath}') contains invalid characters for a Windows file name.";
                var ex = new ArgumentException(message, filePath);
                Log.Error("Exception: {0}", ex.ToLogMessage());

                returnResult.AddError(new ErrorData
                {
                    Description = message,
                    Exception = ex,
                    InputFile = filePath
                });
                returnResult.Success = false;
                return returnResult;
            }

            if (!filePath.EndsWith(ApiUtilities.DataWranglerFilterTemplateFileExtension,
                StringComparison.OrdinalIgnoreCase))
            {
                var message = $@"{nameof(DataFileWrangler)}.{nameof(SaveFilterTemplateFile)
                }(). The file name in the '{nameof(filePath)
                }' parameter ('{filePath}') does not have the correct extension for a Data Wrangler Filter Template file.";
                var ex = new FileFormatException(message, filePath);
                Log.Error("Exception: {0}", ex.ToLogMessage());

                returnResult.AddError(new ErrorData
                {
                    Description = message,
                    Exception = ex,
                    InputFile = filePath
                });
                returnResult.Success = false;
                return returnResult;
            }

            // Existence is checked before saving, not while writing. A file created in between is
            // still overwritten by WriteAllText.
            if (ApiUtilities.FileExists(filePath) && !overwrite)
            {
                var message = $@"{nameof(DataFileWrangler)}.{
                    nameof(SaveFilterTemplateFile)
                }(). A Data Wrangler Filter Template file already exists at ('{
                    filePath
                }'), and the parameter 'overwrite' is false. Template data was not saved.";
                var ex = new InvalidOperationException(message);
                Log.Error("Exception: {0}", ex.ToLogMessage());

                returnResult.AddError(new ErrorData
                {
                    Description = message,
                    Exception = ex,
                    InputFile = filePath
                });
                returnResult.Success = false;
                return returnResult;
            }


            // Template data is checked after the path checks. A null template with a bad path
            // reports only the path error.
            if (templateData == null)
            {
                var ex = new ArgumentNullException(nameof(templateData),
                    $@"{nameof(DataFileWrangler)}.{nameof(SaveFilterTemplateFile)
                    }(). The '{nameof(templateData)}' parameter cannot be null.");
                Log.Error("Exception: {0}", ex.ToLogMessage());

                returnResult.AddError(new ErrorData
                {
                    Description = $@"{nameof(DataFileWrangler)}.{nameof(SaveFilterTemplateFile)
                    }(). The '{nameof(templateData)}' parameter cannot be null.",
                    Exception = ex
                });
                returnResult.Success = false;
                return returnResult;
            }

            // Future dates are refused. A filter range can reach up to the present but never past
            // it. The check compares against local time.
            if (templateData.StartDate != null && templateData.StartDate > DateTime.Now)
            {
                var message = string.Format(
                    $@"{nameof(DataFileWrangler)}.{nameof(SaveFilterTemplateFile)
                        }(). The '{nameof(templateData.StartDate)
                        }' property ({{0}}) of the '{nameof(templateData)
                        }' parameter cannot be later than the current date/time.",
                    templateData.StartDate);
                var ex = new ArgumentOutOfRangeException(nameof(templateData.StartDate), message);
                Log.Error("Exception: {0}", ex.ToLogMessage());

                returnResult.AddError(new ErrorData
                {
                    Description = message,
                    Exception = ex
                });
                returnResult.Success = false;
                return returnResult;
            }

            if (templateData.EndDate != null && templateData.EndDate > DateTime.Now)
            {
                var message = string.Format(
                    $@"{nameof(DataFileWrangler)}.{nameof(SaveFilterTemplateFile)
                        }(). The '{nameof(templateData.EndDate)
                        }' property ({{0}}) of the '{nameof(templateData)
                        }' parameter cannot be later than the current date/time.",
                    templateData.EndDate);
                var ex = new ArgumentOutOfRangeException(nameof(templateData.EndDate), message);
                Log.Error("Exception: {0}", ex.ToLogMessage());

                returnResult.AddError(new ErrorData
                {
                    Description = message,
                    Exception = ex
                });
                returnResult.Success = false;
                return returnResult;
            }

            // StartDate equal to EndDate is allowed. Only a start strictly after the end is
            // refused.
            if (templateData.StartDate != null && templateData.EndDate != null &&
                templateData.StartDate > templateData.EndDate)
            {
                var message = string.Format(
                    $@"{nameof(DataFileWrangler)}.{
                        nameof(SaveFilterTemplateFile)
                    }(). The '{nameof(templateData.StartDate)
                    }' property ({{0}}) of the '{nameof(templateData)
                    }' parameter cannot be later than the '{nameof(templateData.EndDate)
                    }' property ({{1}}).",
                    templateData.StartDate, templateData.EndDate);
                var ex = new ArgumentOutOfRangeException(nameof(templateData.StartDate), message);
                Log.Error("Exception: {0}", ex.ToLogMessage());

                returnResult.AddError(new ErrorData
                {
                    Description = message,
                    Exception = ex
                });
                returnResult.Success = false;
                return returnResult;
            }

            // Serialization runs outside the try, so a serializer exception here leaves the method
            // instead of becoming an error entry.
            var templateDataContents = JsonConvert.SerializeObject(templateData);
            try
            {
                // WriteAllText writes UTF-8 and replaces any existing file in full.
                File.WriteAllText(filePath, templateDataContents);
                Log.Info($@"{nameof(DataFileWrangler)}.{
                    nameof(SaveFilterTemplateFile)
                }(). File '{{0}}' successfully saved.", filePath);
            }
            catch (Exception ex)
            {
                var message = $@"{nameof(DataFileWrangler)}.{
                    nameof(SaveFilterTemplateFile)
                }(). Exception thrown while attempting to save template data to '{filePath
                }'.";
                Log.Error("{0} Exception: {1}", message, ex.ToLogMessage());
                returnResult.AddError(new ErrorData
                {
                    Description = message,
                    Exception = ex,
                    OutputFile = filePath
                });
            }

            // Success depends only on the write. FileSize and FileName are filled in only when it
            // worked.
            returnResult.SetSuccessBasedOnErrors();
            var elapTime = DateTime.Now - startTime;
            returnResult.ElapsedTime = elapTime;
            if (returnResult.Success)
            {
                // The file size is read back from disk after the write, so it reflects the actual
                // bytes saved.
                returnResult.FileSize = new FileInfo(filePath).Length;
                returnResult.FileName = Path.GetFileName(filePath);
                Log.Info($@"{nameof(DataFileWrangler)}.{
                    nameof(SaveFilterTemplateFile)
                }(). Completed saving '{{0}}' in {{1}}.", filePath, elapTime);
            }
            else
            {
                Log.Info($@"{nameof(DataFileWrangler)}.{
                    nameof(SaveFilterTemplateFile)
                }(). Completed without saving file in {{0}}.", elapTime);
            }

            return returnResult;
        }


        /// <summary>
        ///     Saves a Data Wrangler Run Data file to a file path for a previous Data Wrangler run.
        /// </summary>
        /// <param name="createdDate">The file path of the create date of the Data Wrangler run.</param>
        /// <param name="processedFiles">A dictionary of file paths and last modified dates for all processed files.</param>
        /// <param name="filePath"> The file path to save the run data to, must end in ApiUtilities.DataWranglerRunDataFileExtension.</param>
        /// <param name="overwrite">
        ///     Whether to overwrite the file if it already exists, throws an exception if <see cref="overwrite" /> is false but
        ///     the
        ///     file exists.
        /// </param>
        /// <returns>A SaveDataFileResult with metadata about the run data file.</returns>
        /// <exception cref="ArgumentNullException">Thrown if a file path is empty or has no file name.</exception>
        /// <exception cref="FileNotFoundException">Thrown if a file path in the collection does not exist.</exception>
        /// <exception cref="NotSupportedException">Thrown if the file path contains a wildcard directory or file name.</exception>
        /// <exception cref="InvalidOperationException">Thrown if the current user does not have permission to access the directory.</exception>
        /// <exception cref="UnauthorizedAccessException">Thrown if the directory is read-only.</exception>
        /// <exception cref="PathTooLongException">Thrown if the path and file name together are too long.</exception>
        /// <exception cref="ArgumentException">Thrown if the file path contains invalid characters.</exception>
        public SaveDataFileResult SaveRunDataFile(DateTime createdDate, IDictionary<string, DateTime> processedFiles,
            string filePath, bool overwrite)
        {
            // This overload has no previous run data, so only the given processed files are saved.
            return SaveRunDataFile(createdDate, processedFiles, null, filePath, overwrite);
        }

        /// <summary>
        ///     Saves a Data Wrangler Run Data file to a file path for a previous Data Wrangler run.
        /// </summary>
        /// <param name="createdDate">The file path of the create date of the Data Wrangler run.</param>
        /// <param name="processedFiles">A dictionary of file paths and last modified dates for all processed files.</param>
        /// <param name="previousRunData">
        ///     (OPTIONAL) The run data from a previous run of Data Wrangler, the data contained in this
        ///     object will be added to the run data file that is saved.
        /// </param>
        /// <param name="filePath">The file path to save the data to, must end in ApiUtilities.DataWranglerRunDataFileExtension.</param>
        /// <param name="overwrite">
        ///     Whether to overwrite the file if it already exists, throws an exception if <see cref="overwrite" /> is false but
        ///     the
        ///     file exists.
        /// </param>
        /// <returns>A SaveDataFileResult with metadata about the run data file.</returns>
        /// <exception cref="ArgumentNullException">Thrown if a file path is empty or has no file name.</exception>
        /// <exception cref="FileNotFoundException">Thrown if a file path in the collection does not exist.</exception>
        /// <exception cref="NotSupportedException">Thrown if the file path contains a wildcard directory or file name.</exception>
        /// <exception cref="InvalidOperationException">Thrown if the current user does not have permission to access the directory.</exception>
        /// <exception cref="UnauthorizedAccessException">Thrown if the directory is read-only.</exception>
        /// <exception cref="PathTooLongException">Thrown if the path and file name together are too long.</exception>
        /// <exception cref="ArgumentException">Thrown if the file path contains invalid characters.</exception>
        public SaveDataFileResult SaveRunDataFile(DateTime createdDate, IDictionary<string, DateTime> processedFiles,
            IRunData previousRunData, string filePath, bool overwrite)
        {
            // The checks match SaveFilterTemplateFile, plus checks on the created date and the
            // processed file dates.
            var startTime = DateTime.Now;
            var returnResult = new SaveDataFileResult();

            if (string.IsNullOrEmpty(filePath))
            {
                var ex = new ArgumentNullException(nameof(filePath), $@"{nameof(DataFileWrangler)}.{nameof(SaveRunDataFile)
                }(). The '{nameof(filePath)}' parameter cannot be null or empty.");
                Log.Error("Exception: {0}", ex.ToLogMessage());

                returnResult.AddError(new ErrorData
                {
                    Description = $@"{nameof(DataFileWrangler)}.{nameof(SaveRunDataFile)
                    }(). The '{nameof(filePath)}' parameter cannot be null or empty.",
                    Exception = ex
                });
                returnResult.Success = false;
                return returnResult;
            }

            if (!ApiUtilities.DirectoryExists(Path.GetDirectoryName(filePath)))
            {
                var message = $@"{nameof(DataFileWrangler)}.{nameof(SaveRunDataFile)
                }(). The directory path in the '{nameof(filePath)}' parameter ('{filePath}') does not exist.";
                var ex = new ArgumentException(message, filePath);
                Log.Error("Exception: {0}", ex.ToLogMessage());

                returnResult.AddError(new ErrorData
                {
                    Description = message,
                    Exception = ex,
                    InputFile = filePath
                });
                returnResult.Success = false;
                return returnResult;
            }

            if (!ApiUtilities.IsValidFileName(Path.GetFileName(filePath)))
            {
                var message = $@"{nameof(DataFileWrangler)}.{nameof(SaveRunDataFile)
                }(). The file name in the '{nameof(filePath)
                }' parameter ('{filePath}') contains invalid characters for a Windows file name.";
                var ex = new ArgumentException(message, filePath);
                Log.Error("Exception: {0}", ex.ToLogMessage());

                returnResult.AddError(new ErrorData
                {
                    Description = message,
                    Exception = ex,
                    InputFile = filePath
                });
                returnResult.Success = false;
                return returnResult;
            }

            if (!filePath.EndsWith(ApiUtilities.DataWranglerRunDataFileExtension, StringComparison.OrdinalIgnoreCase))
            {
                var message = $@"{nameof(DataFileWrangler)}.{nameof(SaveRunDataFile)
                }(). The file name in the '{nameof(filePath)
                }' parameter ('{filePath}') does not have the correct extension for a Data Wrangler Run Data file.";
                var ex = new FileFormatException(message, filePath);
                Log.Error("Exception: {0}", ex.ToLogMessage());

                returnResult.AddError(new ErrorData
                {
                    Description = message,
                    Exception = ex,
                    InputFile = filePath
                });
                returnResult.Success = false;
                return returnResult;
            }

            // An existing file is refused unless overwrite is true. archive.Save replaces it when
            // overwrite is allowed.
            if (ApiUtilities.FileExists(filePath) && !overwrite)
            {
                var message = $@"{nameof(DataFileWrangler)}.{nameof(SaveRunDataFile)
                }(). Data Wrangler Run Data file already exists at '{filePath}', " +
                              "and the parameter 'overwrite' is false. Run data file cannot be saved.";
                var ex = new InvalidOperationException(message);
                Log.Error("Exception: {0}", ex.ToLogMessage());

                returnResult.AddError(new ErrorData
                {
                    Description = message,
                    Exception = ex,
                    InputFile = filePath
                });
                returnResult.Success = false;
                return returnResult;
            }

            // The created date may equal now but not be later. The clock is local time.
            if (createdDate > DateTime.Now)
            {
                var message = string.Format($@"{
                    nameof(DataFileWrangler)
                    }.{
                        nameof(SaveRunDataFile)
                    }(). The '{
                        nameof(createdDate)
                    }' parameter {{0}} cannot be later than the current date/time.",
                    createdDate);
                var ex = new ArgumentOutOfRangeException(nameof(createdDate), message);
                Log.Error("Exception: {0}", ex.ToLogMessage());

                returnResult.AddError(new ErrorData
                {
                    Description = message,
                    Exception = ex,
                    InputFile = filePath
                });
                returnResult.Success = false;
                return returnResult;
            }

            // Both null and empty are reported as ArgumentNullException. This matches the load
            // side, which refuses a run data file that has no processed files.
            if (processedFiles == null || !processedFiles.Any())
            {
                var ex = new ArgumentNullException(nameof(processedFiles),
                    $@"{nameof(DataFileWrangler)}.{nameof(SaveRunDataFile)
                    }(). The '{nameof(processedFiles)}' parameter cannot be empty.");
                Log.Error("Exception: {0}", ex.ToLogMessage());

                returnResult.AddError(new ErrorData
                {
                    Description = $@"{nameof(DataFileWrangler)}.{nameof(SaveRunDataFile)
                    }(). The '{nameof(processedFiles)}' parameter cannot be empty.",
                    Exception = ex
                });
                returnResult.Success = false;
                return returnResult;
            }

            //Handle merging data already processed in a previous run, with the previous data.
            if (previousRunData != null) processedFiles = MergePreviousProcessedFileData(previousRunData, processedFiles);

            // All processed file dates are checked before returning, so one call reports every
            // future-dated file, not just the first.
            var processedFilesDataError = false;
            foreach (var fileName in processedFiles.Keys)
            {
                var lastModDate = processedFiles[fileName];
                // A date equal to now is accepted. Only dates strictly later than the current
                // local time are errors.
                if (lastModDate <= DateTime.Now)
                    continue;

                var message = string.Format(
                    $@"{nameof(DataFileWrangler)}.{nameof(SaveRunDataFile)
                        }(). The Last Modified Date ({{0}}) for the file '{{1}}' in the '{nameof(processedFiles)
                        }' parameter cannot be later than the current date/time.",
                    lastModDate, fileName);
                var ex = new ArgumentOutOfRangeException(nameof(processedFiles), message);
                Log.Error("Exception: {0}", ex.ToLogMessage());

                returnResult.AddError(new ErrorData
                {
                    Description = message,
                    Exception = ex,
                    InputFile = fileName
                });
                // The loop does not stop here, so the error list can hold one entry for each bad
                // file.
                processedFilesDataError = true;
            }

            //Return before saving the run data file if data that makes no 
            //  logical sense has been passed in.
            if (processedFilesDataError)
            {
                returnResult.Success = false;
                return returnResult;
            }

            // When a merge happened, processedFiles is a new dictionary. Otherwise the caller's
            // dictionary is saved without copying.
            var outputData = new RunData
            {
                CreatedDate = createdDate,
                ProcessedFiles = processedFiles
            };


            try
            {
                // Serialization runs inside the try here, unlike the template save, so its
                // failures become error entries.
                var jsonOutputData = JsonConvert.SerializeObject(outputData);

                // The JSON is written with the same UTF-8 encoding that the load side decodes
                // with.
                using (var ms = ApiUtilities.ToStream(jsonOutputData, Encoding.UTF8))
                {
                    using (var archive = new Archive())
                    {
                        // Only this one entry is ever written, which is exactly what
                        // RetrieveRunDataFileContents requires.
                        archive.CreateEntry(LastRunTemplateContentsFileName, ms);
                        // The save happens while the stream is still open, because the entry reads
                        // from it during the save.
                        archive.Save(filePath);
                    }
                }
            }
            catch (Exception ex)
            {
                var message = $@"{
                    nameof(DataFileWrangler)
                }.{
                    nameof(SaveRunDataFile)
                }(). Exception thrown while attempting to save Data Wrangler Run Data file to '{
                    filePath
                }'.";
                Log.Error("{0} Exception: {1}", message, ex.ToLogMessage());
                returnResult.AddError(new ErrorData
                {
                    Description = message,
                    Exception = ex,
                    OutputFile = filePath
                });
            }

            // The timing and the size read-back follow the same pattern as SaveFilterTemplateFile.
            returnResult.SetSuccessBasedOnErrors();
            var elapTime = DateTime.Now - startTime;
            returnResult.ElapsedTime = elapTime;
            if (returnResult.Success)
            {
                returnResult.FileSize = new FileInfo(filePath).Length;
                returnResult.FileName = Path.GetFileName(filePath);
                Log.Info($@"{nameof(DataFileWrangler)}.{nameof(SaveRunDataFile)
                }(). Completed saving '{{0}}' in {{1}}.", filePath, elapTime);
            }
            else
            {
                Log.Info($@"{
                    nameof(DataFileWrangler)
                }.{nameof(SaveRunDataFile)}(). Completed without saving file in {{0}}.", elapTime);
            }

            return returnResult;
        }


        /// <summary>
        /// Wraps one previous run in a list so the merge rule for several runs also applies to a
        /// single one. The latest date per path wins.
        /// </summary>
        private IDictionary<string, DateTime> MergePreviousProcessedFileData(IRunData previousRunData,
            IDictionary<string, DateTime> processedFileData)
        {
            return MergePreviousProcessedFileData(new List<IRunData> {previousRunData}, processedFileData);
        }
    }
}
