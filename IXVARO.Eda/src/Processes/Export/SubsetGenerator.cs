using System;
using System.Collections.Generic;
using System.Linq;
using VELMELIA.GenUtils.Sql;
using Microsoft.Data.SqlClient;
using System.Data;
using IXVARO.Eda.Models;
using IXVARO.EdaCommon.Util;
using IXVARO.Eda.Data;

namespace IXVARO.Eda.Processes.Export
{
    /// <summary>
    /// Used by both the UI and the API to create a subset of an existing IXVARO EDA export.  For example, this is used during an export cat/repl where the user wants to subset an existing export.  
    /// This class generates subsets based on export numbers or EDA Ids.  Either way, EDA Id and family Id logic is observed for deduping, so even if the user specifies an export number or Id that
    /// represents an attachment, the parent document is also included in the new export subset.
    /// 
    /// SubsetGenerator is IDisposable.  You should call Dispose (use the 'using' pattern) to free up memory and close down the connection (in case it was left open).
    /// </summary>
    public class SubsetGenerator : DataManagerBase, IDisposable
    {
        /// <summary>
        /// Create a new Subset generator
        /// </summary>
        /// <param name="edaCase">The eda case for which the subset generation is occurring</param>
        /// <param name="parentExport">The parent export that will be subset</param>
        /// <param name="subSetFile">The path to the file that contains the export numbers or Ids for the subset</param>
        public SubsetGenerator(IEdaCase edaCase, IXVARO.EdaData.Exports.Export parentExport, string subSetFile)
            : base(edaCase)
        {
            this.SubsetFile = subSetFile;
            this.ParentExport = parentExport;
            // The name starts with '#', so SQL Server creates a local temporary table visible only
            // on this connection; every staged query must therefore run on _connection, which is
            // why Stage keeps the connection open.
            _tempTable = "#EdaSubsetTemp";
        }

        #region Properties

        /// <summary>
        /// The path to the subset file on disk
        /// </summary>
        public string SubsetFile
        {
            get;
            private set;
        }

        /// <summary>
        /// The parent export to be subset
        /// </summary>
        public IXVARO.EdaData.Exports.Export ParentExport
        {
            get;
            private set;
        }

        /// <summary>
        /// True once the subset entries have been staged to a temp table, which allows deduplication checks, mismatch checks and the fill.
        /// </summary>
        public bool IsStaged
        {
            get;
            private set;
        }

        private EntryTypes? _entryType;
        public EntryTypes EntryType
        {
            get
            {
                if (!_entryType.HasValue)
                {
                    // The entry type is guessed from the first non-blank line only: a leading "0"
                    // (e.g. "0001234") means export numbers, digits only means Ids, anything else
                    // means export numbers. The result is cached, so later lines are never
                    // re-examined.
                    var item = (Entries.FirstOrDefault(e => !string.IsNullOrWhiteSpace(e))) ?? "";
                    int id = 0;
                    if (item.StartsWith("0"))
                    {
                        _entryType = EntryTypes.ExportNumber;
                    }
                    else if (int.TryParse(item, System.Globalization.NumberStyles.None, null, out id))
                    {
                        _entryType = EntryTypes.Id;
                    }
                    else
                    {
                        _entryType = EntryTypes.ExportNumber;
                    }
                }
                return _entryType.Value;
            }
            set 
            {
                _entryType = value;
            }
        }

        public bool Any
        {
            get
            {
                // ReadLines stops at the first line, so an unloaded file is not read in full. A
                // file with only blank lines still counts as having entries.
                if (_entries == null)
                {
                    // If not already loaded, we don't want to load the whole file into memory unless we have to.
                    return System.IO.File.ReadLines(SubsetFile).Any();
                }
                else
                {
                    return Entries.Any();
                }
            }
        }

        private string[]? _entries;
        public IEnumerable<string> Entries
        {
            get
            {
                if (_entries == null)
                {
                    // The whole file is read once and kept in memory until the object is disposed.
                    _entries = System.IO.File.ReadAllLines(SubsetFile);
                }
                return _entries;
            }
        }

        #endregion Properties

        #region Members


        [Serializable]
        public class InvalidEntryException : Exception
        {
            public EntryTypes EntryType { get; set; }
            public int Line { get; set; }
            
            public InvalidEntryException(string message, EntryTypes entryType, int line) : base(message) 
            {
                this.EntryType = entryType;
                this.Line = line;
            }
            protected InvalidEntryException() : base() { }
            protected InvalidEntryException(string message, Exception inner) : base(message, inner) { }
            protected InvalidEntryException(
              System.Runtime.Serialization.SerializationInfo info,
              System.Runtime.Serialization.StreamingContext context)
                : base(info, context) { }
        }

        public enum EntryTypes
        {
            Id, ExportNumber
        }
        #endregion Members

        #region Public Methods

        private string _tempTable = "";

        /// <summary>
        /// If the subset has been staged, return the number of entries in the subset that did not match a row in the export.
        /// If the subset was not staged, throws an exception.
        /// </summary>
        public int GetMismatchedEntries()
        {
            if (!IsStaged)
            {
                throw new ArgumentException("The subset has not been staged.");
            }
            string stagedCountSql = @"SELECT COUNT(0) FROM [ExportItems] e INNER JOIN [{0}] t ON e.[{1}]=t.[Id] WHERE e.[ExportId]=@exportId";
            // Ids are matched on InventoryItemId and export numbers on ExportNumber, always within
            // the parent export.
            if (EntryType == SubsetGenerator.EntryTypes.Id)
            {
                stagedCountSql = string.Format(stagedCountSql, _tempTable, "InventoryItemId");
            }
            else
            {
                stagedCountSql = string.Format(stagedCountSql, _tempTable, "ExportNumber");
            }
            using (var cmd = new SqlCommand(stagedCountSql))
            {
                SqlParameter exportIdParm = new SqlParameter("@exportId", ParentExport.ID);
                cmd.Parameters.Add(exportIdParm);
                // Returns entries minus matches, i.e. the number of unmatched entries. Blank lines
                // count as entries, and duplicate staged rows each add a match, so 10 lines with 8
                // matches gives 2.
                int matchingItems = this.Entries.Count() - EdaDbUtil.ScalarToInt(this.ExecuteScalar(cmd, _connection));
                return matchingItems;
            }
        }

        /// <summary>
        /// If the subset has been staged, return whether or not it contains duplicate rows.  If the subset was not staged, throws an exception.
        /// </summary>
        /// <returns></returns>
        public bool ContainsDuplicates()
        {
            if (!IsStaged)
            {
                throw new ArgumentException("The subset has not been staged.");
            }
            // Checks for any Id staged more than once; the result is 1 or 0.
            string duplicateCheckSql = string.Format(@"
            IF EXISTS(SELECT * FROM [{0}] GROUP BY [Id] HAVING COUNT(*)>1) 
                SELECT 1
            ELSE
                SELECT 0", _tempTable);
            return EdaDbUtil.ScalarToInt(this.ExecuteScalar(duplicateCheckSql, _connection)) > 0;
        }

        /// <summary>
        /// This method creates a temp table and stages the subset file to it.  
        /// If any process needs to determine whether there are duplicates in the subset file, mismatches between the subset and the export, or needs to fill a new export, 
        /// then this method should be called first.
        /// </summary>
        public void Stage()
        {

            // The connection opened here has to stay open for the later checks and Fill, because
            // the temp table disappears when it closes; Dispose closes it.
            _connection = this.GetConnection();
            CreateTempTable();
            DataTable subsetData = new DataTable();
            if (EntryType == EntryTypes.Id)
            {
                subsetData.Columns.Add("Id", typeof(int));
            }
            else
            {
                subsetData.Columns.Add("Id", typeof(string));
            }
            using (SqlBulkCopy bulkCopier = new SqlBulkCopy(_connection, SqlBulkCopyOptions.TableLock, null))
            {
                int i = 0;
                bulkCopier.DestinationTableName = _tempTable;
                var processed = 0;
                // Entries are sent in batches of 10000. Each pass re-enumerates the array with
                // Skip/Take, and i keeps the 1-based line number across batches for error reports.
                var batch = Entries.Take(10000);
                while (batch.Any())
                {
                    subsetData.Rows.Clear();
                    foreach (var entry in batch)
                    {
                        i++;
                        // Blank lines are skipped but still counted in i and in processed, so line
                        // numbers in errors match the file.
                        if (!string.IsNullOrWhiteSpace(entry))
                        {
                            // A little bit of paranoia here to clear out unintented and mistaken columns and rows.  
                            if (EntryType == EntryTypes.ExportNumber)
                            {
                                if (entry.Length > 255)
                                {
                                    // 255 matches the NVARCHAR(255) column; a longer value would
                                    // fail in the bulk copy, so it is reported here with its line
                                    // number instead.
                                    throw new InvalidEntryException("Entry is not a valid export number (too long)", EntryType, i);
                                }
                            }
                            else
                            {
                                int id = 0;
                                // NumberStyles.None accepts digits only, with no sign, spaces or
                                // separators, so a value like " 12" or "-3" is rejected.
                                if (!int.TryParse(entry, System.Globalization.NumberStyles.None, null, out id))
                                {
                                    throw new InvalidEntryException("Entry is not a valid Id", EntryType, i);
                                }
                            }
                            subsetData.Rows.Add(entry);
                        }
                    }
                    // An exception thrown here or above leaves IsStaged false, so the check
                    // methods and Fill still refuse to run.
                    bulkCopier.WriteToServer(subsetData);

                    processed += batch.Count();
                    batch = Entries.Skip(processed).Take(10000);
                }
            }
            IndexTempTable();
            this.IsStaged = true;
        }

        /// <summary>
        /// Fill the new export with the subset of the original entries, using the staged temp table to do this directly in the DB.  
        /// All family members of each staged entry are added to the new export.  If the subset was not staged, throws an exception.
        /// </summary>
        /// <returns>The number of entries added to the new export</returns>
        public int Fill(int newExportId)
        {
            if (!IsStaged)
            {
                throw new ArgumentException("The subset has not been staged.");
            }

            // Family completion: every parent-export item whose FamilyPid matches the family of
            // any staged entry is copied, so selecting one attachment brings in its parent and
            // siblings. IN removes repeated families, so duplicate entries add nothing extra.
            string sql = @"
            INSERT INTO [dbo].[ExportItems] ([ExportId],[InventoryItemId],[ExportNumber])
            SELECT @newExportId AS [ExportId], e.[InventoryItemId], e.[ExportNumber]
            FROM [dbo].[ExportItems] e  
            INNER JOIN [dbo].[InventoryItems] i
                ON e.[InventoryItemId] = i.[Id]
            WHERE i.[FamilyPid] IN 
            (
                SELECT i.[FamilyPid] FROM [dbo].[ExportItems] e
                INNER JOIN [dbo].[{0}] staged
                    ON e.[{1}] = staged.[Id]
                INNER JOIN [InventoryItems] i 
                    ON e.[InventoryItemId]=i.[Id]
                WHERE e.[ExportId]=@parentExportId
            ) AND e.[ExportId]=@parentExportId";
            if (EntryType == EntryTypes.Id)
            {
                sql = string.Format(sql, _tempTable, "InventoryItemId");
            }
            else
            {
                sql = string.Format(sql, _tempTable, "ExportNumber");
            }
            using (var cmd = new SqlCommand(sql))
            {
                cmd.Parameters.AddWithValue("@parentExportId", ParentExport.ID);
                cmd.Parameters.AddWithValue("@newExportId", newExportId);
                var r = this.ExecuteNonQuery(cmd, _connection);

                // Ordinals are assigned only after all rows are inserted, so numbering covers the
                // full family-complete set.
                EdaCase.ExportItemsModel.AssignOrdinals(newExportId);
                return r;
            }
        }

        /// <summary>
        /// Creates an IX on the Id column of the temp table.  Doing so, sorts the table on the Id and improves SQL performance during bulk inserts
        /// </summary>
        private void IndexTempTable()
        {
            using (var cmd = _connection.CreateCommand())
            {
                cmd.CommandText = string.Format("CREATE NONCLUSTERED INDEX [IX_Id] ON [dbo].[{0}] ([Id] ASC)", _tempTable);
                cmd.ExecuteNonQuery();
            }
        }

        private void CreateTempTable()
        {
            using (var cmd = _connection.CreateCommand())
            {
                if (EntryType == EntryTypes.Id)
                {
                    cmd.CommandText = string.Format("CREATE TABLE [{0}] (Id int NOT NULL)", _tempTable);
                }
                else
                {
                    cmd.CommandText = string.Format("CREATE TABLE [{0}] (Id NVARCHAR(255) NOT NULL)", _tempTable);
                }
                cmd.ExecuteNonQuery();
            }
        }

        private object ExecuteScalar(string sql, SqlConnection c)
        {
            using (var cmd = new SqlCommand(sql))
            {
                return this.ExecuteScalar(cmd, c);
            }

        }
        #endregion Public Methods

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~SubsetGenerator()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only the connection is released, which also drops the temp table; the finalizer path
            // touches nothing managed.
            if (disposing && _connection != null)
            {
                _connection.Dispose();
            }
        }

        private SqlConnection? _connection;
        #endregion
    }
}
