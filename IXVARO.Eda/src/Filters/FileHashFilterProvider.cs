/*
 * Tells whether a SHA-1 value is in CustomFileHashes and recomputes the custom-hash flags on
 * inventory items and the per-source counts. Lookups check an in-memory set filled by
 * InitializeCache. They fall back to a reused parameterised query unless that set is known to hold
 * the whole table. Re-identification is one asynchronous command: BeginReIdentify opens a
 * dedicated connection, EndReIdentify finishes the command and disposes both, and ReIdentify
 * chains the two and blocks.
 */
namespace IXVARO.Eda.Filters
{
    using VELMELIA.GenUtils.Sql;
    using IXVARO.Eda.Models;
    using Microsoft.Data.SqlClient;
    using System.Collections.Generic;
    using System.Data;

    public class FileHashFilterProvider : IXVARO.Eda.Data.DataManagerBase
    {
        /// <summary>
        /// Set only between BeginReIdentify and EndReIdentify; null otherwise, which
        /// CancelReIdentify relies on.
        /// </summary>
        private Microsoft.Data.SqlClient.SqlCommand _asyncReIdentifyCommand;
        private Microsoft.Data.SqlClient.SqlConnection _asyncReIdentifyConnection;
        private System.Collections.Generic.HashSet<string> _cache = new System.Collections.Generic.HashSet<string>();
        private Microsoft.Data.SqlClient.SqlCommand _hashMatchCommand;
        public FileHashFilterProvider(IXVARO.Eda.Models.IEdaCase edaCase) : base(edaCase)
        {
            _hashMatchCommand = CreateHashMatchCommand();
        }
        /// <summary>
        /// True when InitializeCache got back fewer hashes than MaximumCacheSize, so a cache miss
        /// is treated as definitive.
        /// </summary>
        public bool IsCacheCovering
        {
            get;
            private set;
        }
        public int MaximumCacheSize
        {
            get;
            set;
        }
        /// <summary>
        /// CommandTimeout 0 removes the time limit, since the update touches every inventory item.
        /// EndReIdentify must be called afterwards to release the command and connection.
        /// </summary>
        public System.IAsyncResult BeginReIdentify()
        {
            _asyncReIdentifyConnection = new Microsoft.Data.SqlClient.SqlConnection(EdaCase.Connector.GenerateConnectionString(false, 5));
            _asyncReIdentifyConnection.ConnectionString += ";Asynchronous Processing=true";
            _asyncReIdentifyCommand = CreateReIdentifyCommand();
            _asyncReIdentifyConnection.Open();
            _asyncReIdentifyCommand.Connection = _asyncReIdentifyConnection;
            _asyncReIdentifyCommand.CommandTimeout = 0;
            return _asyncReIdentifyCommand.BeginExecuteNonQuery();
        }
        public void CancelReIdentify()
        {
            if ((_asyncReIdentifyCommand != null))
            {
                _asyncReIdentifyCommand.Cancel();
            }
        }
        /// <summary>
        /// Swallows the error raised when the command was cancelled, rethrows any other database
        /// error, and always disposes and clears both objects.
        /// </summary>
        public void EndReIdentify(System.IAsyncResult asyncResult)
        {
            try
            {
                _asyncReIdentifyCommand.EndExecuteNonQuery(asyncResult);
                return;
            }
            catch (System.Data.Common.DbException ex)
            {
                if (DbExtensions.IsSqlCancellationException(ex))
                {
                    // Operation cancelled by user.
                    return;
                }
                throw;
            }
            finally
            {
                _asyncReIdentifyCommand.Dispose();
                _asyncReIdentifyCommand = null;
                _asyncReIdentifyConnection.Dispose();
                _asyncReIdentifyConnection = null;
            }
        }
        /// <summary>
        /// A cache hit returns true at once. On a miss the database is queried, unless the cache
        /// covers the table. Before InitializeCache runs, the set is empty and not covering, so
        /// every call queries the database.
        /// </summary>
        public bool Filter(string sha1)
        {
            if (_cache.Contains(sha1))
            {
                return true;
            }
            if ((IsCacheCovering == false))
            {
                _hashMatchCommand.Parameters["@Hash"].Value = sha1;
                return System.Convert.ToBoolean(ExecuteScalar(_hashMatchCommand, CommandTimeout));
            }
            return false;
        }
        /// <summary>
        /// With MaximumCacheSize 100,000 and 4,000 stored hashes, the cache covers the table. If
        /// 100,000 come back, more may exist, so misses still go to the database. With the default
        /// size of 0, it is never covering.
        /// </summary>
        public void InitializeCache()
        {
            System.Collections.Generic.ICollection<string> hashes = EdaCase.FiltersModel.GetCustomFileHashes(this.MaximumCacheSize);
            _cache = new System.Collections.Generic.HashSet<string>(hashes);
            IsCacheCovering = (_cache.Count < MaximumCacheSize);
        }
        public void ReIdentify()
        {
            System.IAsyncResult asyncResult = BeginReIdentify();
            asyncResult.AsyncWaitHandle.WaitOne();
            EndReIdentify(asyncResult);
        }
        public int TotalCustomFileHashFlags()
        {
            return EdaCase.InventoryItemTestsModel.GetTotalCustomFileHashFlags();
        }
        public int TotalCustomFileHashItems()
        {
            return EdaCase.InventoryItemTestsModel.GetTotalCustomFileHashItems();
        }
        private Microsoft.Data.SqlClient.SqlCommand CreateHashMatchCommand()
        {
            return new Microsoft.Data.SqlClient.SqlCommand {
                    CommandText = @"
            IF EXISTS(SELECT * FROM [dbo].[CustomFileHashes] WITH (NOLOCK) WHERE [Sha1] =@Hash)
                SELECT 'true'
            ELSE
                SELECT 'false'",
                    Parameters = {
                        new Microsoft.Data.SqlClient.SqlParameter("@Hash", System.Data.SqlDbType.VarChar, 50)}
                    };
        }
        /// <summary>
        /// Clears every item flag and then sets it where the item's hash matches a custom hash and
        /// NIST is not 1. It then zeroes every source count and refills it with that source's
        /// flagged items where NIST is 0.
        /// </summary>
        private Microsoft.Data.SqlClient.SqlCommand CreateReIdentifyCommand()
        {
            return new Microsoft.Data.SqlClient.SqlCommand(@"
            UPDATE [dbo].[InventoryItems] SET [CustomFileHash]=0
            UPDATE [dbo].[InventoryItems] SET [CustomFileHash]=1 WHERE [Sha1Hash] IN
            (
                SELECT i.[Sha1Hash] FROM
                [InventoryItems] i
                INNER JOIN
                [CustomFileHashes] h
                ON i.[Sha1Hash] = h.[Sha1] AND i.[NIST] <> 1
            )
            UPDATE Sources SET CustomFileHashes = 0
            UPDATE Sources SET CustomFileHashes = i.CustomFileHashCount
            FROM Sources s
            INNER JOIN
            (
                Select SourceID, Count(ID) as CustomFileHashCount 
                FROM [dbo].[InventoryItems]
                WHERE NIST = 0 AND CustomFileHash > 0
                Group by SourceID
            ) i ON s.Id = i.SourceID");
        }
    }
}
