/*
 * Runs an NSRL hash import on a background task and exposes its progress for polling.
 * LoadHashesAsync starts LoadHashesFromArchive. That method validates the file through a reader
 * from NsrlLoader.NistFileReaderFactory, optionally rebuilds the hashes table and records a
 * History row. It then extracts the file, streams SHA-1 hashes into NistStore in batches,
 * optionally indexes and deduplicates, and finally marks the History row completed. LoadingStatus,
 * PercentComplete, TotalHashesLoaded and Exception are written by that task and read by callers,
 * while Cancel signals the shared token that the task checks between steps. NsrlFilePath must be
 * set before loading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.Logging;

namespace IXVARO.NistConfiguration
{    
    public class NistHashLoader
    {
        /// <summary>
        /// Number of hashes collected into each batch, so each NistStore.AddHashes bulk copy
        /// receives one batch rather than one round trip per hash.
        /// </summary>
        private const int InsertBatchSize = 10000;
        /// <summary>
        /// One source per loader that is never replaced, so after Cancel any later LoadHashesAsync
        /// on this instance is handed an already canceled token.
        /// </summary>
        private readonly CancellationTokenSource _cancelTokenSource = new CancellationTokenSource();
        private readonly NistStore _parentNistStore;

        private string _nsrlFilePath;
        public NistHashLoader(NistStore nistStore)
        {
            _parentNistStore = nistStore;
            LoadingStatus = "";
        }
        
        public Exception Exception { get; private set; }
        public bool IsCancellationRequested => _cancelTokenSource.IsCancellationRequested;
        public string LoadingStatus { get; private set; }
        
        public string NsrlFilePath
        {
            get { return _nsrlFilePath; }
            set
            {
                _nsrlFilePath = value;
                // Setting the path resets LoadingStatus to a pending message built from the file
                // name only, e.g. "C:\nsrl\rds.zip" gives "rds.zip is pending...".
                LoadingStatus = Path.GetFileName(_nsrlFilePath) + " is pending...";
            }
        }

        public int PercentComplete { get; private set; }
        public int TotalHashesLoaded { get; private set; }

        private CancellationToken Token
        {
            get { return _cancelTokenSource.Token; }
        }

        public void Cancel()
        {
            _cancelTokenSource.Cancel();
            // Only signals the token: the loader thread stops at its next
            // ThrowIfCancellationRequested, so a step already running, such as extraction or a
            // bulk copy, finishes first.
            LoadingStatus = "Canceling - Please Wait";
        }

        public bool GetIsNistConfigured()
        {
            return _parentNistStore.GetIsNistConfigured();
        }

        public DateTime? GetNistLastLoadedDate()
        {
            return _parentNistStore.GetNistLastLoadedDate();
        }

        public long GetTotalHashesLoaded()
        {
            return _parentNistStore.GetTotalHashesLoaded();
        }

        public Task LoadHashesAsync(bool refreshSchema, bool createIndex)
        {
            LoadingStatus = "Loading File " + Path.GetFileName(NsrlFilePath);
            // With the token passed here, a token canceled before the task starts keeps the body
            // from running. An OperationCanceledException for this token ends the task Canceled,
            // while other errors fault it after Exception is set.
            return Task.Factory.StartNew(LoadHashesFromArchive,
                new LoadNistHashTaskParams {RefreshSchema = refreshSchema, CreateIndex = createIndex}, Token);
        }

        private void AddHashes(IList<string> sha1Hashes)
        {
            _parentNistStore.AddHashes(sha1Hashes);
            // A running total for this instance that is never reset between loads; it counts rows
            // sent, before DeleteDuplicates removes repeats.
            TotalHashesLoaded += sha1Hashes.Count;
        }

        private int AddHistory(string nistFileName)
        {
            return _parentNistStore.AddHistory(nistFileName);
        }

        private void LoadHashesFromArchive(object taskParamsObject)
        {
            var nistParams = (LoadNistHashTaskParams) taskParamsObject;
            string nistFile = "";
            try
            {
                var fileReader = NsrlLoader.NistFileReaderFactory.GetNistReader(NsrlFilePath);
                // A null reader means no reader matched the file. The ApplicationException is
                // caught below, where the general handler overwrites this status with "Error
                // Loading File ..." and stores the exception.
                if (fileReader == null || !fileReader.Validate(NsrlFilePath))
                {
                    LoadingStatus = "Invalid NSRL File: " + Path.GetFileName(NsrlFilePath);
                    throw new ApplicationException(LoadingStatus);
                }

                Token.ThrowIfCancellationRequested();

                Exception = null;
                if (nistParams.RefreshSchema)
                {
                    LoadingStatus = "Refreshing Schema...";
                    _parentNistStore.RefreshSchema();
                }

                // The History row is written before any hashes. AddHistory also clears Completed
                // on older rows, so GetIsNistConfigured reports false until SetHistoryCompleted
                // runs at the end.
                int id = AddHistory(Path.GetFileName(NsrlFilePath));

                Token.ThrowIfCancellationRequested();

                LoadingStatus = "Unpacking Hashes for " + Path.GetFileName(NsrlFilePath) + "...";
                // nistFile is assigned here so the finally block can delete the extracted copy.
                // Until then it is "", for which File.Exists returns false, so nothing is deleted.
                nistFile = fileReader.ExtractNistFile(NsrlFilePath);

                Token.ThrowIfCancellationRequested();

                LoadingStatus = "Loading Hashes for " + Path.GetFileName(NsrlFilePath) + "...";
                var isSqlLiteFile = fileReader.IsSqlLiteFile(nistFile);
                
                Log.Info("Uploading hashes to NIST DB.");
                if (isSqlLiteFile)
                {
                    foreach (var hashes in fileReader.AllSha1HashesFromSqlLiteDb(nistFile).Batch(InsertBatchSize))
                    {
                        Token.ThrowIfCancellationRequested();
                    
                        // Progress is taken from the reader after it yields the batch and before
                        // the batch is inserted, so it tracks reading rather than inserting.
                        PercentComplete = fileReader.PercentYielded;
                        AddHashes(hashes);
                    }
                }
                else
                {
                    foreach (var hashes in fileReader.AllSha1Hashes(nistFile).Batch(InsertBatchSize))
                    {
                        Token.ThrowIfCancellationRequested();
                    
                        PercentComplete = fileReader.PercentYielded;
                        AddHashes(hashes);
                    }
                }
                Log.Info("Completed uploading hashes to NIST DB.");

                // Without CreateIndex the table stays without keys or indexes and duplicates are
                // kept, and LoadingStatus ends as an empty string.
                if (nistParams.CreateIndex)
                {
                    LoadingStatus = "Adding Indexes...";
                    _parentNistStore.AddIndexes();
                    LoadingStatus = "Finalizing...";
                    _parentNistStore.DeleteDuplicates();
                }

                SetHistoryCompleted(id);

                PercentComplete = 100;
                LoadingStatus = nistParams.CreateIndex ? "Import Completed" : string.Empty;
            }
            catch (OperationCanceledException)
            {
                LoadingStatus = "Canceled";
                PercentComplete = 0;
                // Rethrowing keeps the task Canceled; Exception is left as it was.
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Error loading file: " + ex.ToLogMessage());
                LoadingStatus = "Error Loading File " + Path.GetFileName(NsrlFilePath);
                Exception = ex;
                PercentComplete = 0;
                throw;
            }
            finally
            {
                // Runs after success, cancellation or error. Delete failures are swallowed so the
                // exception being rethrown, if any, still propagates.
                if (File.Exists(nistFile))
                {
                    try
                    {
                        File.Delete(nistFile);
                    }
                    catch
                    {
                    }
                }
            }
        }

        private void SetHistoryCompleted(int id)
        {
            _parentNistStore.SetHistoryCompleted(id);
        }
    }

    internal sealed class LoadNistHashTaskParams
    {
        public bool CreateIndex { get; set; }
        public bool RefreshSchema { get; set; }
    }
}
