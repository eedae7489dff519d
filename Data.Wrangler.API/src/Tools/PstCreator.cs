/*
 * Copies selected folders and their messages from one or more input PST files into new PST output
 * files, and starts a new output file whenever the split check reports the current one as
 * finished. The three public entry points differ only in how inputs map to outputs: one output
 * series per input, one series merging all inputs, or a single input. Each entry point resets the
 * shared fields _copiedFiles, _progressMonitor and _status, then funnels into CreatePstsFromPsts.
 * That method opens each input and consumes its SelectedFolders list one folder per pass,
 * recreating or reopening the output file on every pass. Messages are added through
 * AddIndividualMessage, and progress is pushed via UpdateStatus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Pst;
using Data.Wrangler.API.Common;
using Data.Wrangler.API.DataObjects;
using Data.Wrangler.API.Interfaces.Common;
using Data.Wrangler.API.Interfaces.DataObjects;
using Data.Wrangler.API.Interfaces.Monitors;
using Data.Wrangler.API.Interfaces.Options;
using Data.Wrangler.API.Interfaces.Tools;
using Data.Wrangler.API.Results;
using Data.Wrangler.API.Status;
using VELMELIA.Logging;

namespace Data.Wrangler.API.Tools
{
    internal class PstCreator : IPstCreator
    {
        /// <summary>
        /// Dictionary key under which merge mode records every created output path, used in place
        /// of an input file path.
        /// </summary>
        private const string OneFromManyKey = "OneFromMany";

        #region Private Members

        /// <summary>
        /// Input paths whose selected folders have all been written. It is filled in
        /// CreatePstsFromPsts and read to skip repeated inputs and to report which inputs completed
        /// before a cancel.
        /// </summary>
        IList<string> _copiedFiles;
        /// <summary>
        /// Optional receiver of progress. When null, UpdateStatus only writes trace logs.
        /// </summary>
        private ICreatorMonitor _progressMonitor;
        /// <summary>
        /// Aggregated progress that UpdateStatus hands to the monitor. Each public call replaces
        /// it, so a later call on the same instance discards the earlier call's status.
        /// </summary>
        private CreatorStatus _status;
        #endregion

        #region Constructors

        public PstCreator()
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Create a new PST (or multiple PSTs if splitting was specified) for each PST submitted.
        /// </summary>
        public void CreateMultiplePstsFromMultiplePsts(IList<IOutputOptions> outputOptionsList,
            SameFromSameCreateContainerResult result, int splitSize, ICancelToken cancelToken = null, ICreatorMonitor progressMonitor = null)
        {
            var startDateTime = DateTime.Now;

            Log.Info("Started PstCreator.CreateMultiplePstsFromMultiplePsts().");

            // Shared fields are reset here before any work, because CreatePstsFromPsts and
            // UpdateStatus read them rather than taking them as parameters.
            _progressMonitor = progressMonitor;
            _progressMonitor?.Started();
            _status = new CreatorStatus() { IsManyToOne = false };
            _copiedFiles = new List<string>();
            IDictionary<string, IList<string>> originalAndCreatedFilePaths = new Dictionary<string, IList<string>>();

            foreach (var outputOptions in outputOptionsList)
            {
                // Cancellation is checked before each input, so a cancel stops the loop without
                // touching the remaining options.
                if (cancelToken != null && cancelToken.RequestCancel)
                {
                    Log.Debug("PstCreator.CreateMultiplePstsFromMultiplePsts(). Cancel requested.");
                    result.Cancelled = true;
                    break;
                }

                _status.CurrentInputFilePath = outputOptions.InputFilePath;
                _status.CurrentInputFile = Path.GetFileName(outputOptions.InputFilePath);
                _status.CurrentOutputFile = outputOptions.OutputFileName;
                _status.CurrentDestinationMailboxName = outputOptions.DestinationMailboxName;

                var inputDetails = new CreatorInputDetails();
                var outputDetails = new CreatorOutputDetails();
                var errors = new List<ErrorData>();
                var warnings = new List<string>();

                // _copiedFiles only gains a path once that input's folders were all written. A
                // repeated input path is therefore skipped, still counted as a created file, and
                // listed once in DuplicateFiles.
                if (_copiedFiles.Contains(outputOptions.InputFilePath))
                {
                    string warning = "An instance of the PST '" + outputOptions.InputFilePath + "' has already been processed.";
                    Log.Warning(warning);
                    result.AddWarning(warning);
                    _status.FilesCreated++;

                    inputDetails.InputFileCompleted = true;
                    outputDetails.OutputFileCompleted = true;
                    UpdateStatus(inputDetails, outputDetails);

                    if (!result.DuplicateFiles.Contains(outputOptions.InputFilePath))
                    {
                        result.DuplicateFiles.Add(outputOptions.InputFilePath);
                    }
                    continue;
                }

                // A null input path is stored under the empty-string key. Each input path gets
                // exactly one list of created output files, even if it appears in several options.
                if (!originalAndCreatedFilePaths.ContainsKey(outputOptions.InputFilePath ?? string.Empty))
                {
                    originalAndCreatedFilePaths.Add(outputOptions.InputFilePath ?? string.Empty, new List<string>());
                }

                // Each input is handled as a one-element list in per-input mode, so its split
                // state restarts with its own output path.
                CreatePstsFromPst(outputOptions, splitSize, errors, warnings, cancelToken, originalAndCreatedFilePaths,
                    inputDetails, outputDetails);
                result.AddErrors(errors);
                result.AddWarnings(warnings);

                Log.Info("Created output file: '{0}'.", outputOptions.OutputFilePath);

                // CreatePstsFromPsts returns silently on cancel, so the token is rechecked here to
                // mark the result cancelled and to skip the completion bookkeeping for this input.
                if (cancelToken != null && cancelToken.RequestCancel)
                {
                    Log.Debug("PstCreator.CreateMultiplePstsFromMultiplePsts(). Cancel requested.");
                    result.Cancelled = true;
                    break;
                }

                // Input file completed.
                if (_copiedFiles.Contains(outputOptions.InputFilePath))
                {
                    result.CompletedInputFilePaths.Add(outputOptions.InputFilePath);
                }
                Log.Debug("PstCreator.CreateMultiplePstsFromMultiplePsts(). Output file completed.");
                outputDetails.OutputFileCompleted = true;
                UpdateStatus(inputDetails, outputDetails);
            }

            // The result gets the full map, including inputs whose output list stayed empty
            // because opening or copying failed.
            result.OriginalAndCreatedFilePaths = originalAndCreatedFilePaths;
            var elapsedTime = DateTime.Now - startDateTime;
            Log.Info("PstCreator.CreateMultiplePstsFromMultiplePsts(). Completed in {0}.", elapsedTime);
            result.ElapsedTime = elapsedTime;
            result.SetSuccessBasedOnErrors();
        }

        /// <summary>
        /// Creates a new PST (or multiple PSTs if splitting was specified) by combining
        /// the submitted PST files (and folders to be copied).
        /// </summary>
        public void CreateOnePstFromMultiplePsts(IList<IOutputOptions> outputOptionsList,
            OneFromManyCreatePstResult result, int splitSize, ICancelToken cancelToken = null, ICreatorMonitor progressMonitor = null)
        {
            var startDateTime = DateTime.Now;

            Log.Info("Started PstCreator.CreateOnePstFromMultiplePsts().");

            _copiedFiles = new List<string>();
            _progressMonitor = progressMonitor;
            _progressMonitor?.Started();

            // The first options entry supplies the initial status. An empty list throws here
            // before anything is written.
            var outputFilePath = outputOptionsList[0].OutputFileName;
            var destinationMailboxName = outputOptionsList[0].OutputFileName;
            _status = new CreatorStatus() { CurrentOutputFile = outputFilePath, CurrentDestinationMailboxName = destinationMailboxName, IsManyToOne = true };
            // Merge mode records all created paths under the single OneFromManyKey entry, which
            // CreatePstsFromPsts looks up on every pass.
            IDictionary<string, IList<string>> originalAndCreatedFilePaths = new Dictionary<string, IList<string>>
            {
                { OneFromManyKey, new List<string>() }
            };

            var outputDetails = new CreatorOutputDetails();
            var inputDetails = new CreatorInputDetails();
            var errors = new List<ErrorData>();
            var warnings = new List<string>();

            // The merge flag makes CreatePstsFromPsts keep one split series across all inputs,
            // nesting each input's folders under its destination mailbox name.
            CreatePstsFromPsts(outputOptionsList, splitSize, errors, warnings, cancelToken, originalAndCreatedFilePaths,
                inputDetails, outputDetails, true);

            Log.Debug("PstCreator.CreateOnePstFromMultiplePsts(). Output file completed.");
            inputDetails.InputFileCompleted = true;
            outputDetails.OutputFileCompleted = true;
            UpdateStatus(inputDetails, outputDetails);

            if (cancelToken != null && cancelToken.RequestCancel)
            {
                Log.Debug("PstCreator.CreateOnePstFromMultiplePsts(). Cancel requested.");
                result.Cancelled = true;

                Log.Info("Before cancel was requested, the following input files were processed:");
                // _copiedFiles holds only the inputs that were fully written before the cancel.
                // The input named in the status when cancel hit is reported separately as in
                // progress.
                foreach (var inputFilePath in _copiedFiles)
                {
                    Log.Info(inputFilePath);
                    result.CompletedInputFilePaths.Add(inputFilePath);
                }

                Log.Info("Processing of the following file was interrupted by the cancel request: '{0}'.", _status.CurrentInputFilePath);
                result.InProgressInputFilePath = _status.CurrentInputFilePath;
            }

            result.AddErrors(errors);
            result.AddWarnings(warnings);
            result.SetSuccessBasedOnErrors();
            // The list under OneFromManyKey holds each distinct output file path written, in
            // first-use order.
            result.CreatedFilePaths = originalAndCreatedFilePaths[OneFromManyKey];

            var elapsedTime = DateTime.Now - startDateTime;
            Log.Info("PstCreator.CreateOnePstFromMultiplePsts(). Completed in {0}.", elapsedTime);
            result.ElapsedTime = elapsedTime;
        }

        /// <summary>
        /// Extract the submitted folder(s) and submit them to the result or split into
        /// multiple result files if the size was over the split size.
        /// </summary>
        public void CreateOnePstFromOnePst(IOutputOptions outputOptions, SameFromSameCreateContainerResult result, int splitSize,
            ICancelToken cancelToken = null, ICreatorMonitor progressMonitor = null)
        {
            var startDateTime = DateTime.Now;

            Log.Info("Started PstCreator.CreateOnePstFromOnePst().");

            _copiedFiles = new List<string>();
            _progressMonitor = progressMonitor;
            _progressMonitor?.Started();
            _status = new CreatorStatus()
            {
                CurrentInputFilePath = outputOptions.InputFilePath,
                CurrentInputFile = Path.GetFileName(outputOptions.InputFilePath),
                CurrentOutputFile = outputOptions.OutputFileName,
                CurrentDestinationMailboxName = outputOptions.DestinationMailboxName,
                IsManyToOne = false
            };

            var inputDetails = new CreatorInputDetails();
            var outputDetails = new CreatorOutputDetails();
            var errors = new List<ErrorData>();
            var warnings = new List<string>();

            if (_copiedFiles.Contains(outputOptions.InputFilePath))
            {
                string warning = "An instance of the PST '" + outputOptions.InputFilePath + "' has already been processed.";
                Log.Warning(warning);
                result.AddWarning(warning);
                _status.FilesCreated++;

                inputDetails.InputFileCompleted = true;
                outputDetails.OutputFileCompleted = true;
                UpdateStatus(inputDetails, outputDetails);

                if (!result.DuplicateFiles.Contains(outputOptions.InputFilePath))
                {
                    result.DuplicateFiles.Add(outputOptions.InputFilePath);
                }
            }
            else
            {
                IDictionary<string, IList<string>> originalAndCreatedFilePaths = new Dictionary<string, IList<string>>
                {
                    { outputOptions.InputFilePath ?? string.Empty, new List<string>() }
                };

                // The dictionary above already holds this input's key, which CreatePstsFromPsts
                // requires when it records output paths.
                CreatePstsFromPst(outputOptions, splitSize, errors, warnings, cancelToken, originalAndCreatedFilePaths,
                    inputDetails, outputDetails);
                result.AddErrors(errors);
                result.AddWarnings(warnings);
                result.SetSuccessBasedOnErrors();
                result.OriginalAndCreatedFilePaths = originalAndCreatedFilePaths;

                // On cancel the output is not marked completed. Created paths and errors gathered
                // so far are still kept in the result.
                if (cancelToken != null && cancelToken.RequestCancel)
                {
                    result.Cancelled = true;
                }
                else
                {
                    Log.Debug("PstCreator.CreateOnePstFromOnePst(). Output file completed.");
                    outputDetails.OutputFileCompleted = true;
                    UpdateStatus(inputDetails, outputDetails);
                }
            }

            var elapsedTime = DateTime.Now - startDateTime;
            Log.Info("PstCreator.CreateOnePstFromOnePst(). Completed in {0}.", elapsedTime);
            result.ElapsedTime = elapsedTime;
        }

        #endregion

        #region Private Methods

        /// <summary>
        ///  An individual item can throw an exception in certain cases, such as when an embedded OLE
        ///  attachment needs to be saved to a file on disk, but the file system keeps interfering locking
        ///  the file, so it can't be loaded. We just skip the attachment in this case and go on.
        /// </summary>        
        private static bool AddIndividualMessage(MapiMessage message, FolderInfo subFolder, IOutputOptions outputOptions,
            string updatedOutputFilePath, string outputFolderPath, string folderName, IList<ErrorData> errors, int index, int messageCount)
        {
            // The first add is attempted as is. Only an InvalidOperationException triggers the
            // fallback below; any other exception goes to the last catch.
            try
            {
                subFolder.AddMessage(message);
            }
            catch (InvalidOperationException ex)
            {
                try
                {
                    // Embedded OLE attachments are stripped from the message and the add is
                    // retried. A failure of this retry lands in the inner catch, not the outer
                    // catch clauses of the first try.
                    var numEmbeddedOleAttachmentsRemoved = ApiUtilities.RemoveEmbeddedOleAttachments(message);
                    subFolder.AddMessage(message);
                    // When the retry succeeds with attachments removed, the message still counts
                    // as written (true is returned), but the loss is recorded as an ErrorData
                    // entry carrying the original exception. When nothing was removed, no entry is
                    // recorded.
                    if (numEmbeddedOleAttachmentsRemoved > 0)
                    {
                        var warningMessage = numEmbeddedOleAttachmentsRemoved == 1
                            ? "An embedded OLE attachment in this message could not be processed. The message has been added without the attachment."
                            : string.Format("{0} embedded OLE attachments in this message could not be processed. The message has been added without the attachments.",
                                numEmbeddedOleAttachmentsRemoved);
                        errors.Add(new ErrorData
                        {
                            Description = warningMessage,
                            Exception = ex,
                            InputFile = outputOptions.InputFilePath,
                            FolderPath = outputFolderPath,
                            MessageSubject = message.Subject,
                            OutputFile = updatedOutputFilePath
                        });
                    }
                }
                catch (Exception ex2)
                {
                    var errorMessage = string.Format("PstCreator.WalkSubfoldersToCopy(). Error adding message {0} of {1} from folder '{2}'. ", index + 1,
                        messageCount, folderName);
                    Log.Error(errorMessage + ex2.ToLogMessage());
                    errors.Add(new ErrorData
                    {
                        Description = errorMessage,
                        Exception = ex2,
                        InputFile = outputOptions.InputFilePath,
                        FolderPath = outputFolderPath,
                        MessageSubject = message.Subject,
                        OutputFile = updatedOutputFilePath
                    });
                    // Returning false tells the caller the message was not written, so it is not
                    // counted in MessagesWritten or subFolderCopied.
                    return false;
                }
            }
            catch (Exception ex)
            {
                var errorMessage = string.Format("PstCreator.WalkSubfoldersToCopy(). Error adding message {0} of {1} from folder '{2}'. ", index + 1,
                    messageCount, folderName);
                Log.Error(errorMessage + ex.ToLogMessage());
                errors.Add(new ErrorData
                {
                    Description = errorMessage,
                    Exception = ex,
                    InputFile = outputOptions.InputFilePath,
                    FolderPath = outputFolderPath,
                    MessageSubject = message.Subject,
                    OutputFile = updatedOutputFilePath
                });
                return false;
            }
            // Reached when the first add succeeded, or when the retry after stripping attachments
            // succeeded.
            return true;
        }

        /// <summary>
        /// Wraps a single input as a one-element list and runs it in per-input mode, so its
        /// last-input check compares 1 against 1.
        /// </summary>
        private void CreatePstsFromPst(IOutputOptions outputOptions, int splitSize, IList<ErrorData> errors, IList<string> warnings,
            ICancelToken cancelToken, IDictionary<string, IList<string>> originalAndCreatedFilePaths, CreatorInputDetails inputDetails, CreatorOutputDetails outputDetails)
        {
            var outputOptionsList = new List<IOutputOptions> { outputOptions };

            CreatePstsFromPsts(outputOptionsList, splitSize, errors, warnings, cancelToken, originalAndCreatedFilePaths,
                inputDetails, outputDetails, false);
        }

        private void CreatePstsFromPsts(IList<IOutputOptions> outputOptionsList, int splitSize,
            IList<ErrorData> errors, IList<string> warnings, ICancelToken cancelToken,
            IDictionary<string, IList<string>> originalAndCreatedFilePaths, CreatorInputDetails inputDetails, CreatorOutputDetails outputDetails, bool isManyToOne)
        {
            // numOutputOptions and outputOptionsNum together tell IsFinished when the last folder
            // of the last input is written. outputOptionsNum is 1-based and advances once per
            // input, including skipped ones.
            var numOutputOptions = outputOptionsList.Count;
            int outputOptionsNum = 1;
            // Starts true so the first pass creates a fresh output file. Afterwards it holds the
            // previous pass's split decision: true means create the next file, false means reopen
            // the current file.
            bool outputFileFinished = true;
            // Running sum of the sizes of output files already finished. Added to the current file
            // size it gives TotalBytesWritten; for example, finished parts of 100 and 120 bytes
            // plus a current file of 30 bytes report 250.
            long totalBytesWrittenForOneOutput = 0;
            // In merge mode this single split tracker spans every input, so all inputs fill the
            // same output series.
            var splitInfo = new SplitInfo(splitSize, outputOptionsList[0].OutputFilePath, false);

            foreach (var outputOptions in outputOptionsList)
            {
                if (isManyToOne)
                {
                    // A fresh details object per input gives per-input counts. Reassigning the
                    // parameter affects only this method's copy, not the caller's object.
                    inputDetails = new CreatorInputDetails();
                    _status.CurrentInputFilePath = outputOptions.InputFilePath;
                    _status.CurrentInputFile = Path.GetFileName(outputOptions.InputFilePath);
                    _status.CurrentOutputFile = outputOptions.OutputFileName;
                    _status.CurrentDestinationMailboxName = outputOptions.DestinationMailboxName;
                }
                else
                {
                    // Setting this here *only* for the non-many to one scenario as for many to one the new file paths are maintained per Act.
                    splitInfo = new SplitInfo(splitSize, outputOptions.OutputFilePath, false);// keep track of each output file
                }
                try
                {
                    // OpenPst reports failure by returning null with an exception message. Its
                    // friendly message is kept as a warning even when the file did open.
                    using (PersonalStorage pst = PstUtilities.OpenPst(outputOptions.InputFilePath, out string exceptionMessage, out string friendlyMessage))
                    {
                        if (!string.IsNullOrEmpty(friendlyMessage))
                        {
                            warnings.Add(friendlyMessage);
                        }

                        if (pst == null)
                        {
                            var errorData = new ErrorData
                            {
                                Description = "PstCreator.CreatePstsFromPsts(). Error opening PST " + outputOptions.InputFilePath + ".",
                                Exception = new Exception(exceptionMessage),
                                InputFile = outputOptions.InputFilePath,
                                OutputFile = outputOptions.OutputFilePath
                            };

                            errors.Add(errorData);
                            // The counter is advanced here because continue skips the increment at
                            // the bottom of the loop, and the last-input check depends on it.
                            outputOptionsNum++;
                            continue;
                        }

                        if (cancelToken != null && cancelToken.RequestCancel)
                        {
                            Log.Debug("PstCreator.CreatePstsFromPsts(). Cancel requested [1].");
                            // The input is disposed by the using block on return. The caller
                            // detects the cancel through the same token.
                            return; // ** //
                        }

                        // Use a do/while loop here because even if the size to which this file has grown
                        // to is over the split size, all partially copied folders will need to have their
                        // information recorded for continuing the copy operation.
                        bool inputFileFinished; // outputFileFinished is defined above so it can be checked above for outputOptionsNum vs num files in list
                        // Each pass removes exactly one folder from SelectedFolders, so the loop
                        // runs once per selected folder. The output file is opened and closed once
                        // per pass.
                        do
                        {
                            long fileSizeWritten = 0;
                            string updatedFilePath = splitInfo.NewFilePath;
                            string key = isManyToOne ? OneFromManyKey : outputOptions.InputFilePath;
                            // The same output file is reopened on later passes, so its path is
                            // added only once. The key must already exist in the dictionary, which
                            // every caller ensures before calling.
                            if (!originalAndCreatedFilePaths[key].Contains(updatedFilePath))
                            {
                                originalAndCreatedFilePaths[key].Add(updatedFilePath);
                            }

                            // Unicode format is used for new files. Reopening with FromFile lets a
                            // folder continue in the file the previous pass left unfinished.
                            using (var outputPst = outputFileFinished ? PersonalStorage.Create(splitInfo.NewFilePath, FileFormatVersion.Unicode) : PersonalStorage.FromFile(splitInfo.NewFilePath))
                            {

                                outputDetails.AddOutputFilePath(splitInfo.NewFilePath);
                                UpdateStatus(inputDetails, outputDetails);

                                // If the output file is new, name the rootfolder's display name
                                // accordingly since in the case of a split file, we don't want
                                // the display name to say something that's not right like:
                                // test Account - Support 2 - 1.pst - 2
                                // For a new file, it will just say Support 2 - 1.pst
                                if (outputFileFinished)
                                {
                                    outputPst.Store.ChangeDisplayName(Path.GetFileNameWithoutExtension(splitInfo.NewFilePath));
                                }

                                Log.Trace("splitInfo.NewFilePath: {0}", splitInfo.NewFilePath);

                                // Assume only one folder is being copied.
                                // If multiple folders are being copied, each would be at depth 0.
                                var folderToCopy = outputOptions.SelectedFolders[0];
                                // SelectedFolders belongs to the caller's options and is emptied
                                // as folders are written. An empty list makes the index above
                                // throw, and the outer catch records that as an error for this
                                // input.
                                outputOptions.SelectedFolders.RemoveAt(0); // a folder has been removed since it's written
                                Log.Info("Processing folder: {0}", folderToCopy.Name);

                                FolderInfo outputFolder;
                                // A depth-0 folder becomes the output's root in per-input mode,
                                // renamed after the folder. In merge mode it becomes a child of a
                                // folder named for the destination mailbox, so each input's tree
                                // stays apart.
                                if (folderToCopy.Depth == 0)
                                {
                                    if (isManyToOne)
                                    {
                                        // Create a child folder here and put folder to copy below it
                                        outputFolder = outputPst.RootFolder.AddSubFolder(outputOptions.DestinationMailboxName);
                                        outputFolder = outputFolder.AddSubFolder(folderToCopy.Name);
                                    }
                                    else
                                    {
                                        // Change the name of the root folder to give it a fitting name
                                        outputPst.RootFolder.ChangeDisplayName(folderToCopy.Name);
                                        outputFolder = outputPst.RootFolder;
                                    }
                                }
                                else
                                {
                                    // Not folder at root; it's first child folder may need to be created
                                    outputFolder = isManyToOne
                                        ? outputPst.RootFolder.GetSubFolder(outputOptions.DestinationMailboxName)
                                        : outputPst.RootFolder;
                                    // When the mailbox folder is not found in merge mode, it is
                                    // created before the folder chain is built beneath it.
                                    if (outputFolder == null && isManyToOne)
                                    {
                                        outputFolder = outputPst.RootFolder.AddSubFolder(outputOptions.DestinationMailboxName);
                                    }

                                    // Walks the names from GetSubFolderList one level at a time.
                                    // An existing child with the same display name (compared
                                    // case-insensitively) is reused, otherwise it is added, so
                                    // later passes extend the same tree instead of duplicating it.
                                    foreach (var folderName in folderToCopy.GetSubFolderList())
                                    {
                                        var parentFolder = outputFolder;
                                        outputFolder = parentFolder.EnumerateFolders().Any(f => f.DisplayName.Equals(folderName, StringComparison.OrdinalIgnoreCase))
                                            ? parentFolder.GetSubFolder(folderName)
                                            : parentFolder.AddSubFolder(folderName);
                                    }
                                }

                                // The folders should already be created, but perhaps the folder copied didn't have any messages
                                var subFolderCopied = 0;
                                // Folders that are unselected or have no message IDs get only
                                // their folder chain created. They are not counted in
                                // FoldersWritten.
                                if (folderToCopy.Selected && folderToCopy.MessageIds.Any())
                                {
                                    // Drops the first backslash-separated segment of the output
                                    // folder's full path for error reports; for example, A\B\C
                                    // becomes B\C.
                                    var folderList = outputFolder.RetrieveFullPath().Split('\\').ToList();
                                    folderList.RemoveAt(0);
                                    var outputFolderPath = string.Join("\\", folderList);
                                    int i = 0;
                                    var messageCount = folderToCopy.MessageIds.Count;
                                    foreach (var messageId in folderToCopy.MessageIds)
                                    {
                                        if (cancelToken != null && cancelToken.RequestCancel)
                                        {
                                            Log.Debug("PstCreator.CreatePstsFromPsts(). Cancel requested [2].");
                                            return; // ** //
                                        }
                                        try
                                        {
                                            // AddIndividualMessage handles its own add failures.
                                            // Exceptions reaching the catch below come from
                                            // extracting the message or reading the file size.
                                            if (AddIndividualMessage(pst.ExtractMessage(messageId), outputFolder, outputOptions,
                                                updatedFilePath, outputFolderPath, outputFolder.DisplayName, errors, i, messageCount))
                                            {
                                                inputDetails.MessagesWritten++;
                                                subFolderCopied++;
                                            }

                                            // The output size on disk is reread after each
                                            // message. The last value of this pass feeds the split
                                            // decision, and it stays 0 when no message got that
                                            // far.
                                            fileSizeWritten = new FileInfo(updatedFilePath).Length;
                                            outputDetails.CurrentFileBytesWritten = fileSizeWritten;
                                            outputDetails.TotalBytesWritten = fileSizeWritten + totalBytesWrittenForOneOutput;
                                        }
                                        catch (Exception ex)
                                        {
                                            // The subject is recovered by scanning the source
                                            // folder for the failing message ID, for the error
                                            // report only.
                                            var currentMsgInfo =
                                                pst.GetFolderById(folderToCopy.EntryId).EnumerateMessages()
                                                    .ToList()
                                                    .First(m => m.EntryIdString == messageId);
                                            exceptionMessage = "PstCreator.CreatePstsFromPsts(). Exception thrown while processing message with ID <" + messageId + "> and Subject '" + currentMsgInfo.Subject + "' in folder '" + folderToCopy.Name + "'. ";
                                            Log.Error(exceptionMessage + ex.ToLogMessage());
                                            errors.Add(new ErrorData
                                            {
                                                Description = exceptionMessage,
                                                Exception = ex,
                                                InputFile = outputOptions.InputFilePath,
                                                OutputFile = outputOptions.OutputFilePath,
                                                FolderPath = outputFolderPath,
                                                MessageSubject = currentMsgInfo.Subject
                                            });
                                        }

                                        // i advances for failed messages too, so the status is
                                        // refreshed after messages 10, 20, 30 and so on, whatever
                                        // their outcome.
                                        i++;

                                        // Every 10 messages update the status
                                        if (i % 10 == 0)
                                        {
                                            UpdateStatus(inputDetails, outputDetails);
                                        }
                                    }

                                    // Folder was completed
                                    inputDetails.FoldersWritten++;
                                    UpdateStatus(inputDetails, outputDetails);

                                    Log.Info("Successfully processed {0:N0} of {1:N0} messages for folder '{2}'.", subFolderCopied, messageCount, folderToCopy.Name);
                                    // numLost counts both messages AddIndividualMessage rejected
                                    // and those whose extraction threw; for example, 2 failures
                                    // out of 50 messages give a warning for 2 messages.
                                    if (subFolderCopied != messageCount)
                                    {
                                        var numLost = messageCount - subFolderCopied;
                                        var warningMessage = (numLost == 1 ? "1 message" : string.Format("{0:N0} messages", numLost)) + " could not be processed in the folder '"
                                            + folderToCopy.Name + "'.";
                                        Log.Warning(warningMessage);
                                        warnings.Add(warningMessage);
                                    }
                                }

                                // Detect if input file finished
                                inputFileFinished = !outputOptions.SelectedFolders.Any();
                                // The second argument is true only when this input has no folders
                                // left and it is the last input; for example, with 3 inputs it is
                                // true only after the final folder of the third. The
                                // non-short-circuit & evaluates both sides either way.
                                outputFileFinished = splitInfo.IsFinished(fileSizeWritten, inputFileFinished & (outputOptionsNum == numOutputOptions));
                                Log.Debug("PstCreator.CreatePstsFromPsts(). inputFileFinished: {0}.", inputFileFinished);
                                Log.Debug("PstCreator.CreatePstsFromPsts(). outputFileFinished: {0}.", outputFileFinished);

                                if (inputFileFinished)
                                {
                                    Log.Info("Finished processing input file: {0}.", outputOptions.InputFilePath);
                                    // Recording the input here is what later marks it completed,
                                    // or flags a repeat of it as a duplicate.
                                    _copiedFiles.Add(outputOptions.InputFilePath);
                                    inputDetails.InputFileCompleted = true;
                                    UpdateStatus(inputDetails, outputDetails);
                                }

                                if (outputFileFinished)
                                {
                                    Log.Info("Finished creating output file: {0}", updatedFilePath);
                                    // TotalBytesProcessed adds the whole input file's size each
                                    // time an output file finishes. totalBytesWrittenForOneOutput
                                    // and TotalBytesCreated add the finished output's size.
                                    _status.FilesCreated++; // This will now be the file count; files will always be counted for here since Duplicate file check counts them elsewhere.
                                    _status.TotalBytesProcessed += new FileInfo(outputOptions.InputFilePath).Length;
                                    var outputFileSize = new FileInfo(updatedFilePath).Length;
                                    totalBytesWrittenForOneOutput += outputFileSize;
                                    _status.TotalBytesCreated += outputFileSize;
                                    UpdateStatus(inputDetails, outputDetails);
                                }

                                // If the folder ran into a cancel request, don't bother splitting up the output file.
                                if (cancelToken != null && cancelToken.RequestCancel)
                                {
                                    // The output is disposed by the using block on this return.
                                    // Path recording and status for this pass were already done
                                    // above.
                                    Log.Debug("PstCreator.CreatePstsFromPsts(). Cancel requested [3].");
                                    return; // ** //
                                }

                            } // End of the outputPst using block
                        } while (!inputFileFinished);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure for this input, including folder creation or an empty
                    // SelectedFolders list, is recorded, and the loop moves on to the next input.
                    var message = "PstCreator.CreatePstsFromPsts(). Exception thrown. ";
                    Log.Error(message + ex.ToLogMessage());
                    errors.Add(new ErrorData
                    {
                        Description = message,
                        Exception = ex,
                        InputFile = outputOptions.InputFilePath,
                        OutputFile = outputOptions.OutputFilePath
                    });
                }
                // Advances once per input that did not hit the early continue, keeping the
                // last-input comparison in step with the list.
                outputOptionsNum++;
            }
        }

        #region UpdateStatus
        /// <summary>
        /// Stores the given details in _status, input details keyed by the current destination
        /// mailbox name and output details keyed by the current output file, then passes the whole
        /// status to the monitor.
        /// </summary>
        void UpdateStatus(CreatorInputDetails inputDetails, CreatorOutputDetails outputDetails)
        {
            if (_progressMonitor == null || _status == null)
            {
                // Without a monitor or status, the counts are still written to the trace log, with
                // a placeholder when the mailbox name is unavailable.
                Log.Trace("Details for CurrentDestinationMailboxName {0}: FoldersWritten: {1}; MessagesWritten: {2}; InputFileCompleted: {3}.",
                    _status?.CurrentDestinationMailboxName ?? "***UNKNOWN***", inputDetails.FoldersWritten, inputDetails.MessagesWritten, inputDetails.InputFileCompleted);
                Log.Trace("Either _progressMonitor or _status was null. Not updating status.");
                return; // ** //
            }

            _status.AddInputDetails(_status.CurrentDestinationMailboxName, inputDetails);
            _status.AddOutputDetails(_status.CurrentOutputFile, outputDetails);
            _progressMonitor.UpdateStatus(_status);
        }
        #endregion

        #endregion
    }
}
