/*
 * Reads and maintains the Directories table through the one QueryExecutor passed to the
 * constructor. It covers schema upgrades, lookups of directory rows by id, path, root path, source
 * or inventory item, full file paths built by joining InventoryItems to Directories, removal of
 * unreferenced rows, and path renames. Every query that yields DirectoryEntry objects is mapped by
 * ParseDirectoryEntry. Update reads and writes OriginalPath, so AddOriginalPathColumn must have
 * run on the database first.
 */
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using IXVARO.EdaData.Inventory;
using System.Linq;

namespace IXVARO.EdaRepository.CaseRepos.Metadata
{
    internal sealed class DirectoryEntryRepository : IDirectoryEntryRepository
    {
        /// <summary>
        /// Set once in the constructor and used by every query in this class.
        /// </summary>
        private readonly QueryExecutor Qex;

        internal DirectoryEntryRepository(QueryExecutor qex)
        {
            Qex = qex;
        }

        /// <summary>
        /// Guarded by an INFORMATION_SCHEMA check, so running it again on an upgraded database
        /// changes nothing.
        /// </summary>
        public void AddOriginalPathColumn()
        {
            Qex.ReturnsNothing()
                .WithText(@"
IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = N'Directories' AND COLUMN_NAME = N'OriginalPath')
BEGIN
	ALTER TABLE [dbo].[Directories] ADD [OriginalPath] nvarchar(max) NULL
END
")
                .Execute();
        }

        /// <summary>
        /// Replaces IX_PathChecksum with a plain nonclustered index named
        /// IX_DirectoriesPathChecksum, so several rows may share a PathChecksum afterwards. Each
        /// step has its own existence check, so repeated calls leave the database unchanged.
        /// </summary>
        public void EnsurePathIndexIsNotUnique()
        {
            Qex.ReturnsNothing()
                .WithText(@"
IF EXISTS (SELECT 1 FROM sys.indexes WHERE NAME = 'IX_PathChecksum' AND object_id = OBJECT_ID('Directories'))
BEGIN
	DROP INDEX [IX_PathChecksum] ON [dbo].[Directories]
END

IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE NAME = 'IX_DirectoriesPathChecksum' AND object_id = OBJECT_ID('Directories'))
BEGIN
    CREATE NONCLUSTERED INDEX [IX_DirectoriesPathChecksum] ON [dbo].[Directories] (
	    [PathChecksum] ASC
    ) WITH (PAD_INDEX=OFF, STATISTICS_NORECOMPUTE=OFF, SORT_IN_TEMPDB=OFF, IGNORE_DUP_KEY=OFF, DROP_EXISTING=OFF, ONLINE=OFF, ALLOW_ROW_LOCKS=ON, ALLOW_PAGE_LOCKS=ON) ON [PRIMARY]
END
")
                .Execute();
        }

        /// <summary>
        /// DISTINCT is needed because many inventory items can point at one directory; without it a
        /// directory would appear once per item from the source. Directories that no item of the
        /// source references are not returned.
        /// </summary>
        public System.Collections.Generic.ICollection<DirectoryEntry> GetAllDirectorEntriesBySource(int sourceId)
        {
            return Qex.ReturnsCollection(ParseDirectoryEntry)
                .WithText(@"
SELECT DISTINCT d.[Id], d.[Path], d.[Created]
FROM [dbo].[Directories] d
INNER JOIN [dbo].[InventoryItems] ii ON d.[Id] = ii.[DirectoryId]
WHERE ii.[SourceId] = @sourceId
")
                .AddIntParameter("@sourceId", sourceId)
                .Execute();
        }

        public System.Collections.Generic.ICollection<DirectoryEntry> GetAllDirectoryEntries()
        {
            return Qex.ReturnsCollection(ParseDirectoryEntry)
                .WithText("SELECT [Id], [Path], [Created] FROM [dbo].[Directories]")
                .Execute();
        }

        public int GetCountOfDirectoryEntries()
        {
            return Qex.ReturnsScalar<int>()
                .WithText("SELECT COUNT(*) FROM [dbo].[Directories]")
                .Execute();
        }

        public System.Collections.Generic.ICollection<DirectoryEntry> GetDirectoryEntries(System.Collections.Generic.IEnumerable<int> directoryEntryIds)
        {
            // Null or empty input returns an empty list without a round trip, which also keeps an
            // empty IN () list out of the SQL.
            if (directoryEntryIds.IsNullOrEmpty())
            {
                return new System.Collections.Generic.List<DirectoryEntry>();
            }

            // The ids are ints, so their text forms join into a plain list, for example 3, 7 and
            // 12 give IN (3,7,12).
            var ids = string.Join(",", directoryEntryIds.Select(x => x.ToString()));

            var sql = $@"
SELECT [Id], [Path], [Created] 
FROM [dbo].[Directories] 
WHERE [Id] IN ({ids})
";

            return Qex.ReturnsCollection(ParseDirectoryEntry)
                .WithText(sql)
                .WithEstimatedNumberReturnedRows(directoryEntryIds.Count())
                .Execute();
        }

        public System.Collections.Generic.ICollection<DirectoryEntry> GetDirectoryEntriesForInventoryItems(System.Collections.Generic.IEnumerable<int> inventoryItemIds)
        {
            // Null or empty input returns an empty list before the list parameter is built.
            if (inventoryItemIds.IsNullOrEmpty())
            {
                return new System.Collections.Generic.List<DirectoryEntry>();
            }

            // The ids go in as a list parameter joined on its Value column, and DISTINCT collapses
            // items that share a directory.
            return Qex.ReturnsCollection(ParseDirectoryEntry)
                .WithText(@"
SELECT DISTINCT d.[Id], d.[Path], d.[Created] 
FROM [dbo].[InventoryItems] ii
INNER JOIN @inventoryIds ids ON ii.[Id] = ids.[Value]
INNER JOIN [dbo].[Directories] d ON d.[Id] = ii.[DirectoryId]
")
                .AddIntListParameter("@inventoryIds", inventoryItemIds)
                .Execute();
        }

        /// <summary>
        /// Matches the root row itself plus any row whose path starts with rootPath after
        /// AddBackslash, because the trailing % turns the second parameter into a prefix pattern
        /// for LIKE.
        /// </summary>
        public System.Collections.Generic.ICollection<DirectoryEntry> GetDirectoryEntriesWithRootPath(string rootPath)
        {
            return Qex.ReturnsCollection(ParseDirectoryEntry)
                .WithText(@"
SELECT [Id], [Path], [Created] 
FROM [dbo].[Directories] 
WHERE ([Path] = @rootPath) OR ([Path] LIKE @rootPathWithBackslash)
")
                .AddStringParameter("@rootPath", rootPath)
                .AddStringParameter("@rootPathWithBackslash", rootPath.AddBackslash() + "%")
                .Execute();
        }

        public DirectoryEntry GetDirectoryEntry(int directoryEntryId)
        {
            return Qex.ReturnsScalar(ParseDirectoryEntry)
                .WithText(@"
SELECT [Id], [Path], [Created] 
FROM [dbo].[Directories] 
WHERE [Id] = @id
")
                .AddIntParameter("@id", directoryEntryId)
                .Execute();
        }

        /// <summary>
        /// Compares against both the given path and its AddBackslash form, so a stored row is found
        /// whether or not it was saved in that form.
        /// </summary>
        public DirectoryEntry GetDirectoryEntry(string path)
        {
            return Qex.ReturnsScalar(ParseDirectoryEntry)
                .WithText(@"
SELECT [Id], [Path], [Created] 
FROM [dbo].[Directories] 
WHERE [Path] = @path OR [Path] = @pathWithBackslash
")
                .AddStringParameter("@path", path)
                .AddStringParameter("@pathWithBackslash", path.AddBackslash())
                .Execute();
        }

        /// <summary>
        /// Lvl = 0 limits the search to top-level items and ORDER BY Id picks the one with the
        /// lowest id; a null result from Execute becomes string.Empty.
        /// </summary>
        public string GetFirstFullFilePathForSource(int sourceId)
        {
            // Path.Combine joins directory and file name, for example "C:\Data" and "a.txt" give
            // "C:\Data\a.txt".
            return Qex.ReturnsScalar(r => System.IO.Path.Combine(r.GetString("Path"), r.GetString("Filename")))
                .WithText(@"
SELECT TOP 1 d.[Path], ii.[Filename]
FROM [dbo].InventoryItems ii
INNER JOIN [dbo].[Directories] d ON d.[Id] = ii.[DirectoryId]
WHERE ii.[Sourceid] = @sourceId AND ii.[Lvl] = 0
ORDER BY ii.[Id]
")
                .AddIntParameter("@sourceId", sourceId)
                .Execute() ?? string.Empty;
        }

        /// <summary>
        /// Unlike GetFirstFullFilePathForSource, no Lvl filter is applied and a null result is
        /// passed back unchanged.
        /// </summary>
        public string GetFullFilePathForRootItem(int inventoryItemId)
        {
            return Qex.ReturnsScalar(r => System.IO.Path.Combine(r.GetString("Path"), r.GetString("Filename")))
                .WithText(@"
SELECT d.[Path], ii.[Filename]
FROM [dbo].InventoryItems ii
INNER JOIN [dbo].[Directories] d ON d.[Id] = ii.[DirectoryId]
WHERE ii.[Id] = @inventoryItemId
")
                .AddIntParameter("@inventoryItemId", inventoryItemId)
                .Execute();
        }

        /// <summary>
        /// Same filter and ordering as GetFirstFullFilePathForSource, but every matching path is
        /// returned instead of the first.
        /// </summary>
        public System.Collections.Generic.ICollection<string> GetFullFilePathsForSource(int sourceId)
        {
            return Qex.ReturnsCollection(r => System.IO.Path.Combine(r.GetString("Path"), r.GetString("Filename")))
                .WithText(@"
SELECT d.[Path], ii.[Filename]
FROM [dbo].InventoryItems ii
INNER JOIN [dbo].[Directories] d ON d.[Id] = ii.[DirectoryId]
WHERE ii.[Sourceid] = @sourceId AND ii.[Lvl] = 0
ORDER BY ii.[Id]
")
                .AddIntParameter("@sourceId", sourceId)
                .Execute();
        }

        /// <summary>
        /// Deletes directories that no inventory item references; NOLOCK reads InventoryItems
        /// without taking shared locks.
        /// </summary>
        public void RemoveOrphanEntries()
        {
            Qex.ReturnsNothing()
                .WithText("DELETE FROM [dbo].[Directories] WHERE [Id] NOT IN (SELECT [DirectoryId] FROM [dbo].[InventoryItems] WITH(NOLOCK))")
                .WithTimeout(0)
                .Execute();
        }

        /// <summary>
        /// OriginalPath is copied from Path only while it is still NULL, so it keeps the first path
        /// ever stored: renaming A to B and then to C leaves OriginalPath A and Path C.
        /// </summary>
        public void Update(int id, string newPath)
        {
            Qex.ReturnsNothing()
                .WithText(@"
IF ((SELECT [OriginalPath] FROM [dbo].[Directories] WHERE [Id] = @id) IS NULL)
BEGIN
    UPDATE [dbo].[Directories] SET [OriginalPath] = [Path] WHERE [Id] = @id
END
UPDATE [dbo].[Directories] SET [Path] = @newPath WHERE [Id] = @id")
                .AddStringParameter("@newPath", newPath)
                .AddIntParameter("@id", id)
                .Execute();
        }

        /// <summary>
        /// Reads columns by name, so every query mapped here must return columns called Id, Path
        /// and Created.
        /// </summary>
        private static DirectoryEntry ParseDirectoryEntry(System.Data.Common.DbDataReader reader)
        {
            return new DirectoryEntry()
            {
                Id = reader.GetInt32("Id"),
                Path = reader.GetString("Path"),
                Created = reader.GetDateTime("Created")
            };
        }
    }
}
