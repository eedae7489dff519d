/*
 * Holds the pages of one document as a read-only collection backed by an IPageRepository. The page
 * array is loaded lazily on the first count or enumeration and then cached. AddPages, SavePages
 * and DeletePages each replace that cached array, so later reads see their result rather than a
 * fresh database read. A shared empty instance has no repository and a preset empty array, so
 * reading it never queries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Windows;
using IXVARO.IxvaroInterop.Document;
using IXVARO.IxvaroInterop.Repositories;

namespace IXVARO.IxvaroInterop.Pages
{
    public class PageManager : IReadOnlyCollection<Page>
    {
        private static readonly PageManager EmptyPageManager = new PageManager();

        private readonly int _id;
        private readonly IPageRepository _repository;
        private Page[] _pages;

        internal PageManager(IPageRepository repository, int id)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
            _id = id;
            _pages = null;
        }

        private PageManager()
        {
            _pages = Enumerable.Empty<Page>().ToArray();
            _id = -1;
            _repository = null;
        }

        internal static PageManager Empty => EmptyPageManager;

        public int Count => Pages.Length;

        /// <summary>
        /// Caches the first repository result; an empty result is still a non-null array, so it is
        /// not fetched again.
        /// </summary>
        private Page[] Pages => _pages ?? (_pages = GetPageList());

        public IEnumerator<Page> GetEnumerator()
        {
            return Pages.AsEnumerable().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private Page[] GetPageList()
        {
            return _repository.GetPagesForDocument(_id).ToArray();
        }

        public IList<Page> AddPages(int pageCount, IEnumerable<string> files, bool ocrFlag = true,
            Page.Source source = Page.Source.TiffPdfConversion, Page.ColorType? colorType = null)
        {
            if (pageCount <= 0 || files.IsNullOrEmpty()) //Nothing to do
            {
                // With nothing to add, the cached array is returned as it stands, without loading
                // from the repository.
                return _pages;
            }

            var pages = new List<Page>();

            var fileList = files as List<string> ?? files.ToList();
            var resultCount = fileList.Count;
            // With no colour given, every new page gets a null colour id.
            short? colorID = colorType == null ? (short?) null : (short) colorType;
            for (var i = 0; i < pageCount; i++)
            {
                // Only the first page gets a file unless more than one file was given, in which
                // case page i takes file i. Example: three pages with one file give the file, then
                // an empty name twice. Three pages with three files give one file each.
                var fileName = i == 0 || resultCount > 1 ? fileList[i] : string.Empty;

                var page = new Page(
                    pageNumber: i + 1,
                    pageFilename: fileName,
                    ocrFlag: ocrFlag ? 'Y' : 'N',
                    sourceId: (short) source,
                    colorId: colorID);
                pages.Add(page);
            }

            // The new pages replace the cache; nothing is written to the repository until
            // SavePages.
            _pages = pages.ToArray();
            return _pages;
        }

        public IList<Page> SavePages(ConcreteIxvaroDocument doc)
        {
            // Saves the pages held by the document's own page manager, not this instance's cache,
            // and caches the list the repository returns.
            _pages = _repository.SavePages(docId: doc.Id, imgExt: doc.ImageExt, pageList: doc.Pages.Pages.ToList()).ToArray();
            return _pages;
        }

        /// <summary>
        /// Do not pass in the document reference automatically, because FT pages have an imagename and the images are not moved with the pages, so it's not known here what the archive path of the doc is when ft pages are deleted
        /// </summary>
        public void DeletePages(int id, string imageArchiveDirectory = null)
        {
            // The Pages read happens before the rows are deleted, so the paths still come from the
            // loaded pages; the filtering itself is lazy and runs in the loop below.
            var diskPaths = Pages.Where(p => !string.IsNullOrWhiteSpace(p.Image.Path)).Select(p => p.Image.Path);
            _repository.DeletePages(id);

            // Without an archive directory only the database rows are removed and no image files
            // are touched.
            if (!string.IsNullOrWhiteSpace(imageArchiveDirectory))
            {
                foreach (var path in diskPaths)
                {
                    // Each stored image path is combined with the archive directory before the
                    // delete is attempted.
                    Path.Combine(imageArchiveDirectory, path).TryDelete();
                }
            }

            // Resetting to an empty array makes Count zero without a reload.
            _pages = new Page[]{};
        }
        
    }
}
