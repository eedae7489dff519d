/*
 * Maintains the CustomFileHashes SQL table of SHA-1 values. It can hash every file under a folder
 * tree, import hex hashes from a text file, export the table to a text file, count the rows or
 * clear the table. Each public operation resets the progress counters first and fills them as it
 * runs. Pending hashes collect in one list that the import and hashing loops own and pass along.
 * SendFileHashesToTable sends that list as one transactional INSERT batch when it reaches 1000
 * entries, and once more at the end.
 */
namespace IXVARO.Eda.Filters
{
    public class FileHashFilterManager : IXVARO.Eda.Data.DataManagerBase
    {
        /// <summary>
        /// Flush threshold for the pending-hash list. Items are added one at a time and checked
        /// after each, so a batch never holds more than 1000 INSERT statements.
        /// </summary>
        private const int BATCH_SIZE = 1000;
        /// <summary>
        /// Static, so every manager shares one hasher; CreateHashFromFolder replaces it before each
        /// hashing run.
        /// </summary>
        private static System.Security.Cryptography.SHA1CryptoServiceProvider _sha1;
        public FileHashFilterManager(IXVARO.Eda.Models.IEdaCase edaCase) : base(edaCase)
        {
        }
        /// <summary>
        /// Counts invalid import lines, files that vanish or fail to hash, and folders that throw
        /// while their contents are listed for hashing.
        /// </summary>
        public int TotalErrorCount
        {
            get;
            private set;
        }
        public int TotalFileCountErrors
        {
            get;
            private set;
        }
        /// <summary>
        /// Raised only when HashFilesInFolder is given a folder that does not exist, such as a bad
        /// root path.
        /// </summary>
        public int TotalFolderErrorCount
        {
            get;
            private set;
        }
        /// <summary>
        /// Queries the live row count on each get. NOLOCK reads without waiting on locks, so rows
        /// from an insert batch that has not committed yet can be counted.
        /// </summary>
        public int TotalHashCount
        {
            get
            {
                Microsoft.Data.SqlClient.SqlCommand cmd = new Microsoft.Data.SqlClient.SqlCommand(@"SELECT Count([Sha1]) FROM [dbo].[CustomFileHashes] WITH (NOLOCK)");
                return (int)ExecuteScalar(cmd, CommandTimeout);
            }
        }
        /// <summary>
        /// Sums the affected-row counts the server reports for each batch; TotalHashesSubmitted
        /// counts the statements that were sent.
        /// </summary>
        public int TotalHashesAdded
        {
            get;
            private set;
        }
        public int TotalHashesSubmitted
        {
            get;
            private set;
        }
        public int TotalItemsProcessed
        {
            get;
            private set;
        }
        public int TotalItemsToProcess
        {
            get;
            private set;
        }
        public void ClearCustomHashesTable()
        {
            Microsoft.Data.SqlClient.SqlCommand cmd = new Microsoft.Data.SqlClient.SqlCommand(@"DELETE FROM [dbo].[CustomFileHashes]");
            ExecuteScalar(cmd, CommandTimeout);
        }
        /// <summary>
        /// Adds this folder's file count to TotalItemsToProcess and recurses into each subfolder,
        /// without resetting the total first. For example, 3 files here plus two subfolders of 2
        /// files each adds 7. If a folder throws, the error is logged and TotalFileCountErrors is
        /// raised. Whatever that folder had not yet contributed, including its subfolders, is
        /// skipped.
        /// </summary>
        public void CountFilesInFolder(string folderPath)
        {
            try
            {
                this.TotalItemsToProcess = (this.TotalItemsToProcess + System.IO.Directory.GetFiles(folderPath).Length);
                string[] folders = System.IO.Directory.GetDirectories(folderPath);
                for (int i = 0; (i < folders.Length); i = (i + 1))
                {
                    string folder = folders[i];
                    CountFilesInFolder(folder);
                }
            }
            catch (System.UnauthorizedAccessException ex)
            {
                VELMELIA.Logging.Log.Error(("Error counting files in folder. Error: " + VELMELIA.Logging.LoggingExtensions.ToLogMessage(ex, 20)));
                this.TotalFileCountErrors++;
            }
            catch (System.Exception ex)
            {
                VELMELIA.Logging.Log.Error($"Error counting files in folder: {folderPath}  Error: {VELMELIA.Logging.LoggingExtensions.ToLogMessage(ex, 20)}");
                this.TotalFileCountErrors++;
            }
        }
        /// <summary>
        /// Makes two passes over the tree: first it counts files for progress, then it hashes and
        /// inserts them. The argument is cast to string, so any other type throws
        /// InvalidCastException.
        /// </summary>
        public void CreateHashFromFolder(object oFolderName)
        {
            string folderName = ((string)(oFolderName));
            ResetTotals();
            // HashFilesInFolder reads the hasher through the static field, so it must be assigned
            // before hashing begins.
            _sha1 = new System.Security.Cryptography.SHA1CryptoServiceProvider();
            // ResetTotals does not clear this counter, so it is zeroed here before the counting
            // pass.
            this.TotalFileCountErrors = 0;
            VELMELIA.Logging.Log.Info(("Beginning hash generation of root folder: " + folderName));
            System.Diagnostics.Stopwatch timer = System.Diagnostics.Stopwatch.StartNew();
            CountFilesInFolder(folderName);
            VELMELIA.Logging.Log.Info("Total files detected: {0:N0}", new object[] {
                        this.TotalItemsToProcess});
            // Restarted so that the logged elapsed time covers hashing and inserting only.
            timer.Restart();
            System.Collections.Generic.List<string> fileHashes = new System.Collections.Generic.List<string>();
            HashFilesInFolder(folderName, fileHashes);
            // Sends the remainder below the batch threshold; an empty list does nothing.
            SendFileHashesToTable(fileHashes);
            VELMELIA.Logging.Log.Info("Hash generation complete.");
            VELMELIA.Logging.Log.Info("Total files: {0:N0}", new object[] {
                        this.TotalItemsToProcess});
            VELMELIA.Logging.Log.Info("Total processed: {0:N0}", new object[] {
                        this.TotalItemsProcessed});
            VELMELIA.Logging.Log.Info("Total hashes added: {0:N0}", new object[] {
                        this.TotalHashesAdded});
            VELMELIA.Logging.Log.Info("Total file related errors: {0:N0}", new object[] {
                        this.TotalErrorCount});
            VELMELIA.Logging.Log.Info("Total folder related errors: {0:N0}", new object[] {
                        this.TotalFolderErrorCount});
            VELMELIA.Logging.Log.Info(("Elapsed: " + timer.Elapsed.ToString()));
        }
        /// <summary>
        /// Writes one stored hash per line and counts each line in TotalItemsProcessed. The writer
        /// creates or overwrites the file and flushes it when it is disposed.
        /// </summary>
        public void ExportHashesToFile(object oFilename)
        {
            string filename = ((string)(oFilename));
            ResetTotals();
            System.Collections.Generic.ICollection<string> hashes = EdaCase.FiltersModel.GetCustomFileHashes(-1);
            this.TotalItemsToProcess = hashes.Count;
            using (System.IO.StreamWriter writer = new System.IO.StreamWriter(filename))
            {
                System.Collections.Generic.IEnumerator<string> enumerator = hashes.GetEnumerator();
                for (
                ; enumerator.MoveNext(); 
                )
                {
                    string hash = enumerator.Current;
                    writer.WriteLine(hash);
                    this.TotalItemsProcessed = (this.TotalItemsProcessed + 1);
                }
            }
        }
        /// <summary>
        /// Reads one hash per line and strips hyphens, so BitConverter-style values pass. It keeps
        /// only values of exactly 40 hex characters and inserts them in batches of 1000. An invalid
        /// line is logged and counted in TotalErrorCount, and the import carries on.
        /// </summary>
        public void ImportHashesFromFile(object oFilename)
        {
            string filename = ((string)(oFilename));
            ResetTotals();
            VELMELIA.Logging.Log.Info("Beginning import of hash list: {0}", new object[] {
                        filename});
            System.Diagnostics.Stopwatch stopwatch = System.Diagnostics.Stopwatch.StartNew();
            System.Collections.Generic.List<string> fileHashes = new System.Collections.Generic.List<string>();
            // Blank lines are dropped before counting, so totals and logged line positions refer
            // to non-empty lines only.
            System.Collections.Generic.List<string> hashesInFile = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(System.IO.File.ReadAllLines(filename), ((string x) => (string.IsNullOrEmpty(x) == false))));
            this.TotalItemsToProcess = hashesInFile.Count;
            VELMELIA.Logging.Log.Info("Total records to process: {0:N0}", new object[] {
                        this.TotalItemsToProcess});
            // The regex accepts either letter case and the value is not normalised, so a hash is
            // stored in the case it was given.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("^[0-9a-fA-F]{40}$");
            for (
            ; (hashesInFile.Count > 0); 
            )
            {
                string hash = hashesInFile[0];
                hashesInFile.RemoveAt(0);
                string filteredHash = hash.Replace("-", string.Empty);
                if ((regex.IsMatch(filteredHash) == false))
                {
                    // The logged position is TotalItemsProcessed before it is incremented, which
                    // is a zero-based index among the non-empty lines.
                    VELMELIA.Logging.Log.Error(("Hash value contains invalid characters or is not exactly 40 characters long. Valid characters are 0" +
                            "-9, a-f, and A-F. Hash was not added. Line: " + this.TotalItemsProcessed.ToString()));
                    this.TotalErrorCount++;
                }
                else
                {
                    fileHashes.Add(filteredHash);
                }
                this.TotalItemsProcessed++;
                if ((fileHashes.Count >= BATCH_SIZE))
                {
                    SendFileHashesToTable(fileHashes);
                }
            }
            // Sends the final partial batch. For 2,500 valid hashes, the loop sends two batches of
            // 1,000 and this call sends the last 500.
            SendFileHashesToTable(fileHashes);
            VELMELIA.Logging.Log.Info("Hash list import complete.");
            VELMELIA.Logging.Log.Info("Total records in file: {0:N0}", new object[] {
                        this.TotalItemsToProcess});
            VELMELIA.Logging.Log.Info("Total processed: {0:N0}", new object[] {
                        this.TotalItemsProcessed});
            VELMELIA.Logging.Log.Info("Total hashes added: {0:N0}", new object[] {
                        this.TotalHashesAdded});
            VELMELIA.Logging.Log.Info("Total errors: {0:N0}", new object[] {
                        this.TotalErrorCount});
            VELMELIA.Logging.Log.Info(("Elapsed: " + stopwatch.Elapsed.ToString()));
        }
        /// <summary>
        /// Wraps the statements in BEGIN TRANSACTION/COMMIT and runs them on a new connection that
        /// is disposed afterwards. For a multi-statement batch, ExecuteNonQuery returns the total
        /// rows affected, so a full batch of single-row inserts normally returns 1000.
        /// </summary>
        private int ExecuteBatch(string commandText)
        {
            int rowsAffected = 0;
            commandText = @"BEGIN TRANSACTION" + System.Environment.NewLine + commandText + System.Environment.NewLine + @"COMMIT" + System.Environment.NewLine;
            using (Microsoft.Data.SqlClient.SqlConnection connection = new Microsoft.Data.SqlClient.SqlConnection(EdaCase.Connector.GenerateConnectionString(false, 5)))
            {
                connection.Open();
                using (Microsoft.Data.SqlClient.SqlCommand cmd = connection.CreateCommand())
                {
                    cmd.CommandTimeout = this.CommandTimeout;
                    cmd.CommandText = commandText;
                    rowsAffected = cmd.ExecuteNonQuery();
                }
            }
            return rowsAffected;
        }
        /// <summary>
        /// Hashes the files directly in this folder and then recurses into each subfolder. It
        /// appends uppercase hex digests to the shared list and flushes it at 1000. If listing
        /// fails with an I/O or access error, TotalErrorCount is raised and the rest of this folder
        /// is skipped.
        /// </summary>
        private void HashFilesInFolder(string folderPath, System.Collections.Generic.List<string> fileHashes)
        {
            if ((System.IO.Directory.Exists(folderPath) == false))
            {
                VELMELIA.Logging.Log.Error(("Error occurred hashing folder contents. Error: Folder does not exist: " + folderPath));
                this.TotalFolderErrorCount++;
                return;
            }
            try
            {
                string[] files = System.IO.Directory.GetFiles(folderPath, "*", System.IO.SearchOption.TopDirectoryOnly);
                for (int i = 0; (i < files.Length); i = (i + 1))
                {
                    string file = files[i];
                    try
                    {
                        // Checked again because a file can disappear between listing and opening;
                        // a missing file is logged and counted rather than thrown.
                        if (System.IO.File.Exists(file))
                        {
                            using (System.IO.FileStream stream = System.IO.File.OpenRead(file))
                            {
                                // BitConverter gives uppercase pairs joined by hyphens. Removing
                                // the hyphens leaves the 40-character form that
                                // ImportHashesFromFile accepts.
                                fileHashes.Add(System.BitConverter.ToString(_sha1.ComputeHash(stream)).Replace("-", string.Empty));
                            }
                        }
                        else
                        {
                            VELMELIA.Logging.Log.Error(("Error occurred hashing file. Error: File does not exist, is too long, or contains invalid characters." +
                                    "  File: " + file));
                            TotalErrorCount++;
                        }
                    }
                    catch (System.Exception ex)
                    {
                        VELMELIA.Logging.Log.Error(("Error occurred hashing file. File: " + (file + (" Error: (" + VELMELIA.Logging.LoggingExtensions.ToLogMessage(ex, 20)))));
                        this.TotalErrorCount = (this.TotalErrorCount + 1);
                    }
                    // Failed files are counted too, so progress still advances past them.
                    this.TotalItemsProcessed = (this.TotalItemsProcessed + 1);
                    if ((fileHashes.Count >= BATCH_SIZE))
                    {
                        SendFileHashesToTable(fileHashes);
                    }
                }

                // Each recursive call has its own error handling, so a failing subfolder does not
                // stop its siblings.
                string[] folders = System.IO.Directory.GetDirectories(folderPath);
                for (int i = 0; (i < folders.Length); i = (i + 1))
                {
                    string folder = folders[i];
                    HashFilesInFolder(folder, fileHashes);
                }
            }
            catch (System.IO.IOException ex)
            {
                VELMELIA.Logging.Log.Error(("Error occurred hashing folder. Folder: " + (folderPath + (" Error: (" + VELMELIA.Logging.LoggingExtensions.ToLogMessage(ex, 20)))));
                this.TotalErrorCount = (this.TotalErrorCount + 1);
            }
            catch (System.UnauthorizedAccessException ex)
            {
                VELMELIA.Logging.Log.Error(("Error occurred hashing folder. Folder: " + (folderPath + (" Error: (" + VELMELIA.Logging.LoggingExtensions.ToLogMessage(ex, 20)))));
                this.TotalErrorCount = (this.TotalErrorCount + 1);
            }
        }
        /// <summary>
        /// TotalFileCountErrors is not reset here; only CreateHashFromFolder clears it.
        /// </summary>
        private void ResetTotals()
        {
            this.TotalItemsProcessed = 0;
            this.TotalItemsToProcess = 0;
            this.TotalHashesAdded = 0;
            this.TotalHashesSubmitted = 0;
            this.TotalErrorCount = 0;
            this.TotalFolderErrorCount = 0;
        }
        /// <summary>
        /// Builds one INSERT per pending hash and sends them as a single transaction. It then adds
        /// to both counters and empties the list so the caller can keep filling it. An empty list
        /// is a no-op.
        /// </summary>
        private void SendFileHashesToTable(System.Collections.Generic.List<string> fileHashes)
        {
            if ((fileHashes.Count > 0))
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                System.Collections.Generic.IEnumerator<string> enumerator = fileHashes.GetEnumerator();
                for (
                ; enumerator.MoveNext(); 
                )
                {
                    string hash = enumerator.Current;
                    // Single quotes are doubled so each value stays inside its N'...' literal.
                    string sql = string.Format(@"INSERT INTO [dbo].[CustomFileHashes] ([Sha1]) VALUES (N'{0}')", hash.Replace("'", "''"));
                    sb.AppendLine(sql);
                }
                this.TotalHashesSubmitted = (this.TotalHashesSubmitted + fileHashes.Count);
                this.TotalHashesAdded = (this.TotalHashesAdded + ExecuteBatch(sb.ToString()));
                fileHashes.Clear();
            }
        }
    }
}
