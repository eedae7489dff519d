/*
 * Applies edited index settings to the case. UpdateProperties copies them into the case
 * properties, queues an index rebuild when a change needed one, and then clears the rebuild flag
 * so that later calls queue a rebuild only for newer changes.
 */
using Ixvaro.EdaIntegration.Case;
using IXVARO.Eda.Models;
using EdaIntegrationContract.Indexing;

namespace Ixvaro.EdaIntegration.Indexing
{
    public class IndexManager : IIndexManager
    {
        #region ctor
        internal IndexManager(IEdaCase edaCase)
        {
            EdaCase = edaCase;
            Properties = new IndexProperties(EdaCase.Properties);
        }
        #endregion ctor

        #region IIndexManager
        public IIndexProperties Properties { get; private set; }

        public void UpdateProperties()
        {
            ((IndexProperties)Properties).CopyTo(EdaCase.Properties);
            if (Properties.ReindexingRequired)
            {
                // This is queued only after CopyTo has run, so by then the case already holds the
                // new settings.
                new IXVARO.Eda.IndexManager(EdaCase).QueueIndexRebuild();
            }
            // After updating the case, turn the flag off
            ((IndexProperties)Properties).ReindexingRequired = false;
        }
        #endregion IIndexManager

        private readonly IEdaCase EdaCase;
    }
}
