/*
 * Builds the imaging session model from the repositories of a repository factory and keeps that
 * instance for reuse.
 */
using ImagingRepository;

namespace NearNativeImagingLib.Models
{
  public sealed class ModelFactory : IModelFactory
  {
    private readonly RepositoryFactory RepositoryFactory;
		/// <summary>
		/// Stays null until ImagingSessionModel is first read.
		/// </summary>
		private IImagingSessionModel imagingSessionModel;
    
    public ModelFactory(RepositoryFactory repositoryFactory)
	  {
      RepositoryFactory = repositoryFactory;
		}
    
		/// <summary>
		/// On the first read this builds the model from four repositories of the stored factory,
		/// and later reads return that same instance.
		/// </summary>
		public IImagingSessionModel ImagingSessionModel => imagingSessionModel ??
		                                                   (imagingSessionModel = new ImagingSessionModel(RepositoryFactory.ImagingSessionRepository,
		                                                     RepositoryFactory.ImagingQueueItemRepository,
		                                                     RepositoryFactory.ImagingItemRepository,
		                                                     RepositoryFactory.ResizingQueueItemRepository));
	}
}
