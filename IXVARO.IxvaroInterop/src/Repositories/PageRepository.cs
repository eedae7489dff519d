/*
 * Reads, saves and deletes tblPage rows for one document id. Reading joins each page to its tblDoc
 * row, so the first page of an imported document with no stored filename can be given the
 * document's archive image path. Saving inserts one row per page and writes a filename built from
 * the new page key for pages that carry an image. Deleting removes the page rows and sets the
 * document's page count to zero in one batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VELMELIA.GenUtils.Sql;
using IXVARO.IxvaroInterop.Pages;

namespace IXVARO.IxvaroInterop.Repositories
{
    internal class PageRepository : IPageRepository
    {
        private readonly QueryExecutor qex;

        public PageRepository(SqlDatabase database)
        {
            if (database == null)
            {
                throw new ArgumentNullException(nameof(database));
            }

            qex = QueryStart.WithDatabase(database);
        }

        public IList<Page> GetPagesForDocument(int docId)
        {
            return qex
                .ReturnsCollection(ParsePage(docId))
                .WithText("""

                              SELECT [Page], [PageFilename], [OcrFlag], [SourceID], [ColorID], [Path], [ImageExt]
                              FROM [dbo].[tblPage] p
                              JOIN [dbo].[tblDoc] d ON d.[ID] = p.[ID]
                              WHERE p.[ID] = @id

                          """)
                .AddIntParameter("@id", docId)
                .Execute();
        }

        public IList<Page> SavePages(int docId, string imgExt, List<Page> pageList)
        {
            // Counts pages that already carry an image path. More than one means every page has
            // its own file, which mirrors the rule PageManager.AddPages uses when assigning files.
            var resultsCount = pageList.Count(page => !string.IsNullOrWhiteSpace(page.Image.Path));
            
            NonQueryExecutor updatePageFilenameQuery = qex
                .ReturnsNothing()
                .WithText("UPDATE [tblPage] SET [PageFilename] = @PageFilename WHERE [PKey] = @PageKey");

            // The document id is set once; each pass of the loop overwrites only the per-page
            // parameters on this same executor before running it.
            ScalarQueryExecutor<int> insertPageQuery = qex
                .ReturnsScalar<int>()
                .WithText("""

                              INSERT INTO [dbo].[tblPage] (ID, Page, OcrFlag, SourceID, ColorID)
                              OUTPUT [INSERTED].[PKey]
                              VALUES (@ID, @Page, @OcrFlag, @SourceID, @ColorID)

                          """)
                .AddIntParameter("@ID", docId);

            foreach (var page in pageList)
            {
                insertPageQuery
                    .AddOrUpdateIntParameter("@Page", page.PageNumber)
                    .AddOrUpdateParameter("@OcrFlag", page.OcrFlag, System.Data.SqlDbType.Char)
                    .AddOrUpdateShortNullableParameter("@SourceID", page.SourceId)
                    .AddOrUpdateShortNullableParameter("@ColorID", page.ColorId);

                // The OUTPUT clause returns the generated PKey, which becomes the base of this
                // page's image filename.
                var newPageId = insertPageQuery.Execute();

                // Example: three pages with a single image path give resultsCount 1, so only page
                // 1 gets a filename and the rows for pages 2 and 3 keep none.
                var firstPageOrResultsExist = page.PageNumber == 1 || resultsCount > 1;
                if (!firstPageOrResultsExist)
                    continue;

                // The page object is changed in place, so the returned pageList carries the
                // generated paths.
                page.Image = new Files.FileReference(GetImageFilePath(newPageId, imgExt));

                updatePageFilenameQuery
                    .AddOrUpdateIntParameter("@PageKey", newPageId)
                    .AddOrUpdateNVarCharParameter("@PageFilename", page.Image.Path, 255)
                    .Execute();
            }

            return pageList;
        }

        public void DeletePages(int docId)
        {
            qex
                .ReturnsNothing()
                .WithText("""

                              DELETE FROM [dbo].[tblPage] WHERE [ID] = @ID;
                              UPDATE [dbo].[tblDoc] SET [PgCount] = 0 WHERE [ID] = @ID

                          """)
                .AddIntParameter("@ID", docId)
                .Execute();
        }

        private static ResultParser<Page> ParsePage(int docId)
        {
            return new ResultParser<Page>(r =>
            {
                var page = new Page(
                    pageNumber: r.GetInt32("Page"),
                    pageFilename: r.GetStringNullable("PageFilename"),
                    ocrFlag: r.GetString("OcrFlag")[0],
                    sourceId: r.GetInt16Nullable("SourceID"),
                    colorId: r.GetInt16Nullable("ColorID"));

                // Example: an imported document with id 42, no stored filename, Path D and
                // ImageExt tif gets the image path D\00000042.tif.
                if (page.PageNumber == 1)
                {
                    if (page.SourceId == (short)Page.Source.Imported)
                    {
                        if (string.IsNullOrEmpty(page?.Image?.Path))
                        {
                            var archivepath = r.GetString("Path");
                            var imageFileName = System.IO.Path.Combine(archivepath, $"{docId:D8}.{r.GetString("ImageExt")}");
                            page.Image = new Files.FileReference(imageFileName);
                        }
                    }
                }
                return page;
            });
        }

        /// <summary>
        /// Example: key 1234567 pads to 01234567 and becomes 01\23\45\67, then 01\23\45\67.tif with
        /// extension tif. A key longer than eight digits is not trimmed, so only its first eight
        /// characters are used. A blank extension leaves the path without one.
        /// </summary>
        private string GetImageFilePath(int pageId, string imgExt)
        {
            var docIdStr = pageId.ToString().PadLeft(8, '0');
            var directoryPath = string.Join("\\",
                docIdStr.Substring(0, 2),
                docIdStr.Substring(2, 2),
                docIdStr.Substring(4, 2),
                docIdStr.Substring(6, 2));
            if (!string.IsNullOrWhiteSpace(imgExt))
            {
                directoryPath += $".{imgExt}";
            }

            return directoryPath;
        }
    }
}
