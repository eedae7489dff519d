/*
 * Turns PST files into zip archives that hold each selected message as a .msg entry named from its
 * folder path and subject. Both public methods reset the shared _status, _progressMonitor and
 * _copiedFiles fields, check for inputs already converted, and call CreateOneZipFromOnePstImpl.
 * That method opens the PST, takes folders off the front of SelectedFolders and fills an archive
 * until SplitInfo closes it, then starts another split file while folders remain. MassageFileName
 * builds unique entry names, SaveMessage buffers each message in a memory stream until the archive
 * is saved, and UpdateStatus pushes progress to the monitor. Overlapping calls on one instance
 * would overwrite these fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Pst;
using Aspose.Zip;
using Aspose.Zip.Saving;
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
	internal partial class ZipCreator : IZipCreator
	{
		/// <summary>
		/// Entry name used when a subject is blank; MassageFileName also compares against it to
		/// choose which warning to add.
		/// </summary>
		private const string UnknownFileName = "[unknown]";

		/// <summary>
		/// Input paths whose folders were all processed. It is reset at the start of each public
		/// method and used to spot inputs that repeat.
		/// </summary>
		private IList<string> _copiedFiles;
		/// <summary>
		/// Replaced with a new list for each input file and shared by all of that input's split
		/// archives; its streams are disposed after each archive.Save.
		/// </summary>
		private IList<MemoryStream> _messageStreamList;
		/// <summary>
		/// Optional; when it is null, UpdateStatus only logs a trace message.
		/// </summary>
		private ICreatorMonitor _progressMonitor;
		/// <summary>
		/// Shared progress snapshot that every UpdateStatus call sends to the monitor.
		/// </summary>
		private CreatorStatus _status;


		/// <summary>
		/// Processes the output options in order and skips entries with an empty input path. An
		/// input already in _copiedFiles is not converted again: it gets a warning, is counted as
		/// created, is marked complete and is recorded once in DuplicateFiles. Every other input
		/// gets an entry in the path map and goes through CreateOneZipFromOnePstImpl, and its
		/// errors and warnings are merged into result. A cancel stops the loop after the current
		/// input, but Success and the path map are still set after the loop.
		/// </summary>
		public void CreateMultipleZipsFromMultiplePsts(IList<IOutputOptions> outputOptionsList,
			SameFromSameCreateContainerResult result, int splitSize, ICancelToken cancelToken = null,
			ICreatorMonitor progressMonitor = null)
		{
			DateTime startTime = DateTime.Now;
			Log.Info("Started ZipCreator.CreateMultipleZipsFromMultiplePsts().");

			_progressMonitor = progressMonitor;
			// The monitor is told the run started before it receives any status update.
			_progressMonitor?.Started();

			// This status will be updated lots of times
			_status = new CreatorStatus {IsManyToOne = false};

			// This list will keep track of which input files have been completed
			_copiedFiles = new List<string>();

			// Maps each input path to the output paths created from it, one per split file; it is
			// assigned to result after the loop, including on cancel.
			IDictionary<string, IList<string>> originalAndCreatedFilePaths =
				new Dictionary<string, IList<string>>();

			foreach (IOutputOptions oos in outputOptionsList)
			{
				if (string.IsNullOrEmpty(oos.InputFilePath))
				{
					continue;
				}

				_status.CurrentInputFilePath = oos.InputFilePath;
				_status.CurrentInputFile = Path.GetFileName(oos.InputFilePath);
				_status.CurrentOutputFile = oos.OutputFileName;
				_status.CurrentDestinationMailboxName = oos.DestinationMailboxName;

				// Start fresh input and output details for each input file
				CreatorInputDetails inputDetails = new CreatorInputDetails();

				CreatorOutputDetails outputDetails = new CreatorOutputDetails();

				List<ErrorData> innerErrors = new();
				List<string> innerWarnings = new();

				// _copiedFiles only gains a path once all of that input's folders were processed.
				// A path listed twice therefore converts once, while an input that failed partway
				// would be tried again.
				if (_copiedFiles.Contains(oos.InputFilePath))
				{
					string w = $"An instance of the PST '{oos.InputFilePath}' has already been processed.";
					Log.Warning(w);
					result.AddWarning(w);

					_status.FilesCreated++;

					inputDetails.InputFileCompleted = true;
					outputDetails.OutputFileCompleted = true;

					// Publishes completed input and output details under this entry's mailbox and
					// output names.
					UpdateStatus(inputDetails, outputDetails);

					if (!result.DuplicateFiles.Contains(oos.InputFilePath))
					{
						result.DuplicateFiles.Add(oos.InputFilePath);
					}

					continue;
				}

				// Guarded because Dictionary.Add throws on a key that is already present, for
				// example an input listed again after an earlier attempt failed partway.
				if (!originalAndCreatedFilePaths.ContainsKey(oos.InputFilePath))
				{
					originalAndCreatedFilePaths.Add(oos.InputFilePath,new List<string>());
				}

				CreateOneZipFromOnePstImpl(oos, splitSize, innerErrors, innerWarnings, cancelToken,
					originalAndCreatedFilePaths, inputDetails, outputDetails);

				Log.Info("Created output file: '{0}'.", oos.OutputFilePath);

				result.AddErrors(innerErrors);
				result.AddWarnings(innerWarnings);

				// Checked after merging, so a cancelled input still reports its errors, but its
				// output is not marked complete or counted.
				if (cancelToken != null && cancelToken.RequestCancel)
				{
					Log.Debug("ZipCreator.CreateMultipleZipsFromMultiplePsts(). Cancel requested.");
					result.Cancelled = true;
					break;
				}

				Log.Debug("ZipCreator.CreateMultipleZipsFromMultiplePsts(). Output file completed.");
				outputDetails.OutputFileCompleted = true;
				_status.FilesCreated++;
				UpdateStatus(inputDetails, outputDetails);
			}

			// False if any error was collected, even when some outputs were created.
			result.SetSuccessBasedOnErrors();
			result.OriginalAndCreatedFilePaths = originalAndCreatedFilePaths;

			TimeSpan elapsed = DateTime.Now - startTime;

			Log.Info("ZipCreator.CreateMultipleZipsFromMultiplePsts(). Completed in {0}.", elapsed);
			result.ElapsedTime = elapsed;
		}


		/// <summary>
		/// Single-input form of the loop above: the same duplicate handling, conversion and
		/// merging, without an outer loop. Here a successful conversion adds no extra FilesCreated
		/// increment beyond those made per saved archive. ElapsedTime is set before Success.
		/// </summary>
		public void CreateOneZipFromOnePst(IOutputOptions outputOptions, SameFromSameCreateContainerResult result,
			int splitSize, ICancelToken cancelToken = null, ICreatorMonitor progressMonitor = null)
		{
			DateTime startTime = DateTime.Now;
			Log.Info("Started ZipCreator.CreateOneZipFromOnePst().");


			List<ErrorData> innerErrors = new();
			List<string> innerWarnings = new();

			_copiedFiles = new List<string>();

			_progressMonitor = progressMonitor;
			_progressMonitor?.Started();

			_status = new CreatorStatus
			{
				CurrentInputFilePath = outputOptions.InputFilePath,
				CurrentInputFile = Path.GetFileName(outputOptions.InputFilePath),
				CurrentOutputFile = outputOptions.OutputFileName,
				CurrentDestinationMailboxName = outputOptions.DestinationMailboxName,
				IsManyToOne = false
			};

			CreatorInputDetails inputDetails = new CreatorInputDetails();
			CreatorOutputDetails outputDetails = new CreatorOutputDetails();

			if (_copiedFiles.Contains(outputOptions.InputFilePath))
			{
				string w = $"An instance of the PST '{outputOptions.InputFilePath}' has already been processed.";
				Log.Warning(w);
				result.AddWarning(w);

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
				// Seeded with this single input so that CreateOneZipFromOnePstImpl can add each
				// split file path under it.
				IDictionary<string, IList<string>> originalAndCreatedFilePaths = new
					Dictionary<string, IList<string>>
					{
						{outputOptions.InputFilePath ?? "Unknown", new List<string>()}
					};

				CreateOneZipFromOnePstImpl(outputOptions, splitSize, innerErrors, innerWarnings, cancelToken,
					originalAndCreatedFilePaths, inputDetails, outputDetails);

				Log.Info("Created output file: '{0}'.", outputOptions.OutputFilePath);

				result.AddErrors(innerErrors);
				result.AddWarnings(innerWarnings);
				result.OriginalAndCreatedFilePaths = originalAndCreatedFilePaths;

				// On cancel the result is flagged and the output is never marked complete in the
				// status.
				if (cancelToken != null && cancelToken.RequestCancel)
				{
					result.Cancelled = true;
				}
				else
				{
					Log.Debug("ZipCreator.CreateOneZipFromOnePst(). Output file completed.");
					outputDetails.OutputFileCompleted = true;
					UpdateStatus(inputDetails, outputDetails);
				}
			}

			TimeSpan elapsed = DateTime.Now - startTime;

			Log.Info("ZipCreator.CreateOneZipFromOnePst(). Completed in {0}.", elapsed);
			result.ElapsedTime = elapsed;

			result.SetSuccessBasedOnErrors();
		}


		/// <summary>
		/// Writes the message as a .msg into the stream and adds it to the archive under the given
		/// name. The stream is kept in _messageStreamList until archive.Save has read it. Returns the
		/// number of bytes written.
		/// </summary>
		private long SaveMessage(Archive archive, MapiMessage msg, MemoryStream memoryStream, string messageName,
			CreatorInputDetails inputDetails, ref int messagesProcessed)
		{
			// A retry after a failed save reuses the stream, so it starts empty.
			memoryStream.SetLength(0);
			msg.Save(memoryStream);
			memoryStream.Position = 0;
			archive.CreateEntry(messageName, memoryStream);
			_messageStreamList.Add(memoryStream);
			// The counters only rise after CreateEntry succeeds, so a message that throws is not
			// counted; the skipped-message warning in the caller relies on this.
			messagesProcessed++;
			inputDetails.MessagesWritten++;
			return memoryStream.Length;
		}


		/// <summary>
		/// Drops colons, then replaces every invalid file-name character with an underscore by
		/// splitting and rejoining. Example: "Re: a/b" loses the colon to give "Re a/b", and
		/// splitting on '/' then yields "Re a_b".
		/// </summary>
		private static string CreateValidFileName(string value)
		{
			string fileName = value.Replace(":", "");
			fileName = string.Join("_", fileName.Split(Path.GetInvalidFileNameChars()));
			return fileName;
		}


		/// <summary>
		/// Builds the zip entry name for one message. The subject is cleaned, made unique within
		/// the folder through a case-insensitive count in duplicateMessageNames, prefixed with the
		/// folder path and given a .msg extension. Each change to the subject adds a warning.
		/// </summary>
		private static string MassageFileName(IDictionary<string, int> duplicateMessageNames, string fullFolderPath,
			string subject, IList<string> warnings)
		{
			// Blank or whitespace-only subjects become the placeholder; any other subject loses
			// its surrounding whitespace before invalid characters are replaced.
			string fileName = string.IsNullOrWhiteSpace(subject) ? UnknownFileName : subject.Trim();
			fileName = CreateValidFileName(fileName);

			string warning = string.Empty;

			if (fileName == UnknownFileName)
			{
				warning = "The message did not have a subject, so '[unknown]' will be used.";
			}
			else if (fileName != subject)
			{
				warning = $"The message subject was changed from '{subject}' to '{fileName}', to remove leading or trailing whitespace, and/or make it valid as part of a Windows file name.";
			}

			if (!string.IsNullOrEmpty(warning))
			{
				warnings.Add(warning);
				Log.Warning(warning);
			}

			// Keys are lower-cased, so subjects that differ only in case collide and share one
			// counter. Example: "Hi", "hi" and "HI" give "Hi", "hi (2)" and "HI (3)".
			string lowerCaseFileName = fileName.ToLowerInvariant();
			if (duplicateMessageNames.ContainsKey(lowerCaseFileName))
			{
				duplicateMessageNames[lowerCaseFileName]++;

				warning =
					$"A message with the subject name '{fileName}' already exists in this folder, so '({duplicateMessageNames[lowerCaseFileName]})' will be appended to create a unique file name.";
				fileName += $" ({duplicateMessageNames[lowerCaseFileName]})";

				warnings.Add(warning);
				Log.Warning(warning);
			}
			else
			{
				duplicateMessageNames.Add(lowerCaseFileName, 1);
			}

			// Example: folder path "Inbox\Sub" and subject "Hi" give "Inbox\Sub\Hi.msg"; with an
			// empty folder path the result is "Hi.msg".
			string full = string.IsNullOrEmpty(fullFolderPath) ? fileName : fullFolderPath + "\\" + fileName;
			full += ".msg";

			return full;
		}


		/// <summary>
		/// Converts one PST into one or more zip files. Each pass of the outer loop opens a new
		/// split file. The inner loop moves folders from the front of SelectedFolders into the
		/// current archive until SplitInfo reports the file finished, then saves the archive.
		/// SelectedFolders is consumed in the process, so the caller's list is left empty after a
		/// full run. Failures are added to errors instead of being thrown, and a cancel returns
		/// before the current archive is saved.
		/// </summary>
		private void CreateOneZipFromOnePstImpl(IOutputOptions outputOptions, int splitSize, IList<ErrorData> errors,
			IList<string> warnings, ICancelToken cancelToken, IDictionary<string, IList<string>> originalAndCreatedFilePaths, CreatorInputDetails inputDetails, CreatorOutputDetails outputDetails)
		{
			_messageStreamList = new List<MemoryStream>();

			// SplitInfo supplies NewFilePath for each split file and, through IsFinished, decides
			// when to close it from the message bytes added and whether folders remain.
			SplitInfo splitInfo = new(splitSize, outputOptions.OutputFilePath, true);

			try
			{
				// A null result means the open failed, and the returned stackTrace becomes the
				// message of the recorded exception. Any warning is kept even when the open
				// failed.
				PersonalStorage pst = PstUtilities.OpenPst(outputOptions.InputFilePath, out string stackTrace, out string warning);

				try
				{
					if (!string.IsNullOrEmpty(warning))
					{
						warnings.Add(warning);
					}

					bool foldersCompleted;

					if (pst == null)
					{
						string openPstError = $"ZipCreator.CreateOneZipFromOnePstImpl(). Error opening PST {outputOptions.InputFilePath}.";
						errors.Add(new ErrorData
						{
							Description = openPstError,
							Exception = new Exception(stackTrace),
							InputFile = outputOptions.InputFilePath,
							OutputFile = outputOptions.OutputFilePath
						});
						return;
					}

					// Checked before any output file is created, so a cancel here leaves nothing
					// on disk.
					if (cancelToken != null && cancelToken.RequestCancel)
					{
						Log.Debug("ZipCreator.CreateOneZipFromOnePstImpl(). Cancel requested [1].");
						return;
					}

					do
					{
						// FileMode.Create overwrites an existing file of the same name.
						using (FileStream outputStream = File.Open(splitInfo.NewFilePath, FileMode.Create))
						{
							string originalOutputFile = splitInfo.NewFilePath;
							if (!originalAndCreatedFilePaths[outputOptions.InputFilePath].Contains(originalOutputFile))
							{
								originalAndCreatedFilePaths[outputOptions.InputFilePath].Add(originalOutputFile);
							}

							// Start a fresh zip archive with each loop
							outputDetails.AddOutputFilePath(splitInfo.NewFilePath);
							UpdateStatus(inputDetails, outputDetails);

							using (Archive archive = new((ArchiveEntrySettings)null))
							{
								bool outputFileFinished;
								// Declared once per archive, so each split file is measured from
								// zero.
								long newMessagesSize = 0;
								do
								{
									// Repeated for each folder; AddOutputFilePath ignores a path
									// already listed, so this mainly refreshes the monitor.
									outputDetails.AddOutputFilePath(splitInfo.NewFilePath);
									UpdateStatus(inputDetails, outputDetails);

									Log.Trace("splitInfo.NewFilePath: {0}", splitInfo.NewFilePath);

									// Folders are taken off the front of the caller's list, so the
									// count left drives foldersCompleted below. If the list is
									// empty here, the read throws and the outer catch records it
									// as an error for this input.
									IPstFolder outputFolder = outputOptions.SelectedFolders[0];
									outputOptions.SelectedFolders.RemoveAt(0);

									Log.Info("Processing folder: {0}", outputFolder.Name);

									int messagesProcessed = 0;

									// Only process the folder if it is selected and has messages
									if (outputFolder.Selected && outputFolder.MessageIds.Any())
									{
										Dictionary<string, int> duplicateMessageNames = new();

										string folderPath = outputFolder.FullFolderPath;

										// Drops the first path segment up to and including the
										// first backslash. Example: "Root\Inbox\Sub" becomes
										// "Inbox\Sub", and "Root" becomes an empty string.
										int ix = folderPath.IndexOf('\\');
										folderPath = ix == -1 ? String.Empty : folderPath.Substring(ix + 1);

										// index counts every message attempted, failures included,
										// for log text; messagesProcessed counts only messages
										// that were saved.
										int index = 0;
										int maxMessages = outputFolder.MessageIds.Count;

										foreach (string messageEntryId in outputFolder.MessageIds)
										{
											// We will check the cancelToken properties multiple times while saving a single
											// file as there is just no telling how long the process might take.
											if (cancelToken != null && cancelToken.RequestCancel)
											{
												Log.Debug(
													"ZipCreator.CreateOneZipFromOnePstImpl().  Cancel requested [2].");
												return;
											}

											// Try to extract the message.
											MapiMessage msg = pst.ExtractMessage(messageEntryId);

											// Translate the message subject into a legit zip file name,
											// creating a backup file name when appropriate.
											string messageName = MassageFileName(duplicateMessageNames, folderPath,
												msg.Subject, warnings);
											// A new stream for each message, reused only by the
											// OLE retry below.
											MemoryStream memoryStream = new();

											try
											{
												newMessagesSize += SaveMessage(archive, msg, memoryStream, messageName, inputDetails,
													ref messagesProcessed);
											}
											catch (InvalidOperationException ioe)
											{
												// We will get here when processing a message that has an unresolvable
												// OLE attachment, like an embedded message from some unknown email client.
												// We will try to complete the extraction by removing the embedded OLE
												// attachments and saving the message again.
												try
												{
													// The retry saves into the same stream. An error is
													// only recorded when at least one attachment was
													// removed, so a retry that succeeds with none
													// removed adds no error.
													int oleCount = ApiUtilities.RemoveEmbeddedOleAttachments(msg);
													newMessagesSize += SaveMessage(archive, msg, memoryStream, messageName, inputDetails, ref messagesProcessed);

													if (oleCount > 0)
													{
														string desc = oleCount == 1
															? "An embedded OLE attachment in this message could not be processed. The message has been added without the attachment."
															: $"{oleCount} embedded OLE attachments in this message could not be processed. The message has been added without the attachments.";
														errors.Add(new ErrorData
														{
															Description = desc,
															Exception = ioe,
															InputFile = outputOptions.InputFilePath,
															FolderPath = folderPath,
															MessageSubject = msg.Subject,
															OutputFile = splitInfo.NewFilePath
														});
													}
												}
												catch (Exception ex)
												{
													// stackTrace is reused as the error description;
													// index + 1 gives the 1-based position of the
													// message in the folder.
													stackTrace = $"ZipCreator.CreateOneZipFromOnePstImpl(). Error adding message {index + 1} of {maxMessages} from folder '{outputFolder.Name}'. ";
													Log.Error(stackTrace + ex.ToLogMessage());
													errors.Add(new ErrorData
													{
														Description = stackTrace,
														Exception = ex,
														InputFile = outputOptions.InputFilePath,
														FolderPath = folderPath,
														MessageSubject = msg.Subject,
														OutputFile = originalOutputFile
													});
												}
											}
											catch (Exception ex)
											{
												// Handles any failure other than
												// InvalidOperationException from the first save; no
												// retry is tried.
												stackTrace = "ZipCreator.CreateOneZipFromOnePstImpl(). Unable to save message. Path: " +
													folderPath + ". MessageClass: " + msg.MessageClass + ".";
												Log.Error(stackTrace + ex.ToLogMessage());

												errors.Add(new ErrorData
												{
													Description = stackTrace,
													Exception = ex,
													InputFile = outputOptions.InputFilePath,
													FolderPath = folderPath,
													MessageSubject = msg.Subject,
													OutputFile = originalOutputFile
												});
											}

											// Example: index 0, 10, 20 and so on log and update
											// the monitor, so status changes every tenth message
											// and not every message.
											if (index % 10 == 0)
											{
												Log.Debug(
													"ZipCreator.CreateOneZipFromOnePstImpl(). Added message {0:N0} of {1:N0}. createdSize: {2:n0}. targetSize: {3:n0}.",
													index + 1, maxMessages, newMessagesSize, splitInfo.TargetSize);

												UpdateStatus(inputDetails, outputDetails);
											}

											++index;

											if (cancelToken != null && cancelToken.RequestCancel)
											{
												Log.Debug(
													"ZipCreator.CreateOneZipFromOnePstImpl(). Cancel requested [3].");
												return;
											}
										} // End messageEntryId foreach

										// Counted only for folders that were selected and had
										// messages.
										inputDetails.FoldersWritten++;
										UpdateStatus(inputDetails, outputDetails);

										Log.Info(
											"Successfully processed {0:N0} of {1:N0} messages for folder '{2}'.",
											messagesProcessed, maxMessages, outputFolder.Name);

										// Example: a folder with 50 message ids and 47 saves gives
										// the warning "3 messages could not be processed".
										if (messagesProcessed != maxMessages)
										{
											int skippedCount = maxMessages - messagesProcessed;
											string skippedMessagesWarning = (skippedCount == 1
												? "1 message"
												: $"{skippedCount:N0} messages") + " could not be processed in the folder '" + outputFolder.Name + "'.";
											Log.Warning(skippedMessagesWarning);
											warnings.Add(skippedMessagesWarning);
										}
									}

									// Re-evaluated after each folder; the outer loop stops once
									// this is true and the current archive has been saved.
									foldersCompleted = !outputOptions.SelectedFolders.Any();

									// Splitting is only decided between folders, so all messages
									// of one folder always go into the same archive.
									outputFileFinished = splitInfo.IsFinished(newMessagesSize, foldersCompleted);

									bool inputFileFinished = false;
									Log.Debug(
										"ZipCreator.CreateOneZipFromOnePstImpl(). inputFileFinished: {0}.",
										inputFileFinished);
									Log.Debug("ZipCreator.CreateOneZipFromOnePstImpl(). outputFileFinished: {0}.",
										outputFileFinished);

									// Runs once per input, after the last folder is taken. It adds
									// the PST's size on disk to TotalBytesProcessed and records
									// the path in _copiedFiles, which lets later duplicates be
									// skipped.
									if (foldersCompleted)
									{
										Log.Info("Finished processing input file: {0}.", outputOptions.InputFilePath);
										_status.TotalBytesProcessed += new FileInfo(outputOptions.InputFilePath).Length;
										_copiedFiles.Add(outputOptions.InputFilePath);
										inputDetails.InputFileCompleted = true;
										UpdateStatus(inputDetails, outputDetails);
									}

									// A cancel here returns before Save, so the file opened with
									// File.Open is left without any archive content.
									if (cancelToken != null && cancelToken.RequestCancel)
									{
										Log.Debug("ZipCreator.CreateOneZipFromOnePstImpl(). Cancel requested [4].");
										return;
									}

									// If the output file is not done, jump back to the while statement
								} while (!outputFileFinished);

								// If we get here, the output file is done, so let's save the archive
								Log.Info("Preparing to save output file: {0}.", originalOutputFile);

								// ZipFileSaveStarted brackets Save, the step that reads every
								// buffered message stream into the output file.
								outputDetails.ZipFileSaveStarted = true;
								UpdateStatus(inputDetails, outputDetails);

								archive.Save(outputStream);

								// Clean up the memory streams
								foreach (MemoryStream ms in _messageStreamList)
								{
									ms.Flush();
									ms.Dispose();
								}

								Log.Info("Finished saving output file: {0}.", originalOutputFile);
								// FilesCreated rises once per saved split file here, and
								// CreateMultipleZipsFromMultiplePsts adds one more per input
								// afterwards.
								outputDetails.OutputFilesCreated++;
								_status.FilesCreated++;

								// CurrentFileBytesWritten holds the latest split file's size,
								// while TotalBytesWritten sums the sizes of all split files of
								// this input.
								FileInfo fi = new(originalOutputFile);
								long length = fi.Length;
								_status.TotalBytesCreated += length;
								outputDetails.CurrentFileBytesWritten = length;
								outputDetails.TotalBytesWritten += length;
								outputDetails.ZipFileSaveStarted = false;
								UpdateStatus(inputDetails, outputDetails);
							}
						}
					}
					while (!foldersCompleted);
				}
				finally
				{
					// We can close the pst now
					pst?.Dispose();
				}
			}
			catch (Exception ex)
			{
				// Catches anything not handled per message, such as a failure to open a split file
				// or to save an archive. It ends this input, and SelectedFolders may still hold
				// the folders not yet taken.
				const string description = "ZipCreator.CreateOneZipFromOnePstImpl(). Exception thrown. ";
				Log.Error(description + ex.ToLogMessage());
				errors.Add(new ErrorData
				{
					Description = description,
					Exception = ex,
					InputFile = outputOptions.InputFilePath,
					OutputFile = outputOptions.OutputFilePath
				});
			}
		}


		/// <summary>
		/// Only logs a trace message when the monitor or status is missing. Otherwise it stores the
		/// given details under the current mailbox name and output file name, replacing earlier
		/// entries with those keys, and sends the whole _status to the monitor.
		/// </summary>
		private void UpdateStatus(CreatorInputDetails inputDetails, CreatorOutputDetails outputDetails)
		{
			if (_progressMonitor == null || _status == null)
			{
				Log.Trace("Either _progressMonitor or _status was null. Not updating status.");
				return;
			}

			_status.AddInputDetails(_status.CurrentDestinationMailboxName, inputDetails);
			_status.AddOutputDetails(_status.CurrentOutputFile, outputDetails);
			_progressMonitor.UpdateStatus(_status);
		}
	}
}
