/*
 * Builds the repositories against one SQL database: the constructor wraps the database in a single
 * QueryExecutor, and each property creates its repository on first read and caches it in a field.
 * Later reads return that same instance, and all four repositories share the one executor.
 * ResizingQueueItemRepository has an internal constructor, so code outside this assembly reaches
 * it only through this factory.
 */
using VELMELIA.GenUtils.Sql;

namespace ImagingRepository
{
    public sealed class RepositoryFactory : IRepositoryFactory
    {
        private readonly QueryExecutor Qex;

        private IImagingItemRepository imagingItemRepo;

        private IImagingQueueItemRepository imagingQueueItemRepo;

        private IImagingSessionRepository imagingSessionRepo;

        private IResizingQueueItemRepository resizingQueueItemRepo;

        public RepositoryFactory(SqlDatabase repositoryDatabase)
        {
            Qex = QueryStart.WithDatabase(repositoryDatabase);
        }

        #region Properties

        public IImagingItemRepository ImagingItemRepository
        {
            get
            {
                return imagingItemRepo ?? (imagingItemRepo = new ImagingItemRepository(Qex));
            }
        }

        public IImagingQueueItemRepository ImagingQueueItemRepository
        {
            get
            {
                return imagingQueueItemRepo ?? (imagingQueueItemRepo = new ImagingQueueItemRepository(Qex));
            }
        }

        public IImagingSessionRepository ImagingSessionRepository
        {
            get
            {
                return imagingSessionRepo ?? (imagingSessionRepo = new ImagingSessionRepository(Qex));
            }
        }

        public IResizingQueueItemRepository ResizingQueueItemRepository
        {
            get
            {
                return resizingQueueItemRepo ?? (resizingQueueItemRepo = new ResizingQueueItemRepository(Qex));
            }
        }

        #endregion
    }
}
