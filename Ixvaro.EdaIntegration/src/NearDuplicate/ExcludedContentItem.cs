/*
 * Wraps a data-layer excluded content record in the contract type by copying its Id, phrase and
 * modification time once, at construction.
 */
using EdaIntegrationContract.NearDuplicate;
using IXVARO.EdaData.NearDup;
using System;

namespace Ixvaro.EdaIntegration.NearDuplicate
{
    public class ExcludedContentItem : IExcludedContentItem
    {
        internal ExcludedContentItem(IXVARO.EdaData.NearDup.ExcludedContentItem excludedContentItem)
        {
            Id = excludedContentItem.Id;
            Phrase = excludedContentItem.Phrase;
            DateModified = excludedContentItem.DateModified;
        }

        public DateTime? DateModified { get; private set; }
        public int Id { get; private set; }
        /// <summary>
        /// Settable, but a new phrase stays on this copy until it is passed to
        /// ExcludedContentManager.Update.
        /// </summary>
        public string Phrase { get; set; }
    }
}
