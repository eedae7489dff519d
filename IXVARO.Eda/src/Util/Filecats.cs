/*
 * Offers file category checks and category lists in integer form, for code that keeps categories
 * as ints. Each Is method casts the int to FileCategory and defers to its extension method, except
 * IsNotesEmail, which compares against a single category. The static constructor sets up the lists
 * once from the shared category sets.
 */
using IXVARO.Dps;
using IXVARO.Eda;
using IXVARO.FileIdentification;
using System.Collections.Generic;
using System.Linq;

namespace IXVARO.Eda.Util
{
    /// <summary>
    /// Provides categorization methods and category lists.
    /// </summary>
	public static class FileCats
	{
        #region Constructors

        static FileCats()
        {
            // Cast<int> is deferred, so each list converts its source set again every time it is
            // enumerated. ContainerFileCats comes from the Dps set, not from the extension class.
            ArchiveFileCats = FileCategoryExtensions.ArchiveCategories.Cast<int>();
            ForensicImageFileCats = FileCategoryExtensions.ForensicImageCategories.Cast<int>();
            MailStoreFileCats = FileCategoryExtensions.MailStoreCategories.Cast<int>();
            ContainerFileCats = Dps.ContainerCats.Cast<int>();
            UfdrFileCats = FileCategoryExtensions.UfdrCategories.Cast<int>();
        }
        #endregion
        #region Public methods

        public static bool IsArchive(int fileCat)
        {
            return ((FileCategory)fileCat).IsArchive();
        }

        public static bool IsEmail(int fileCat)
        {
            return ((FileCategory)fileCat).IsEmail();
        }

        public static bool IsForensicImage(int fileCat)
        {
            return ((FileCategory)fileCat).IsForensicImage();
        }

        public static bool IsLooseEmail(int fileCat)
        {
            return ((FileCategory)fileCat).IsLooseEmail();
        }

        public static bool IsMailStore(int fileCat)
        {
            return ((FileCategory)fileCat).IsMailStore();
        }

        public static bool IsNotesEmail(int fileCat)
        {
            // Only the Lotus Notes item category matches; no extension method is involved.
            return fileCat == (int)FileCategory.LotusNotesItem;
        }
        #endregion

        #region Properties

        public static IEnumerable<int> ArchiveFileCats { get; private set; }

        public static IEnumerable<int> ForensicImageFileCats { get; private set; }

        public static IEnumerable<int> MailStoreFileCats { get; private set; }

        public static IEnumerable<int> ContainerFileCats { get; private set; }

        public static IEnumerable<int> UfdrFileCats { get; private set; }

        #endregion

    }
}
