/*
 * Exposes the case's excluded content phrases through the contract API and hands every read and
 * write to the case's near-duplicate model. Reads wrap each data-layer record in an
 * ExcludedContentItem copy, so an edit to a returned item reaches the case only through Update.
 * Create and Update reject null, empty or whitespace-only phrases. ById and Update report an
 * unknown id as EdaApiException.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using EdaIntegrationContract;
using EdaIntegrationContract.NearDuplicate;
using IXVARO.Eda.Models;
using IXVARO.EdaData.NearDup;

namespace Ixvaro.EdaIntegration.NearDuplicate
{
    public class ExcludedContentManager : IExcludedContentManager
    {
        private readonly IEdaCase EdaCase;

        internal ExcludedContentManager(IEdaCase edaCase)
        {
            EdaCase = edaCase;
        }

        public IEnumerable<IExcludedContentItem> All()
        {
            var allExcluded  = EdaCase.NearDuplicateModel.GetAllExcludedContentItems();
            // Select is lazy, so the wrappers are built each time the result is enumerated, over
            // the records already fetched.
            return allExcluded.Select(x => new ExcludedContentItem(x));
        }   

        public IExcludedContentItem ById(int id) 
        { 
            var exContentImpl = EdaCase.NearDuplicateModel.GetExcludedContentItem(id);

            if (exContentImpl == null)
                throw new EdaApiException("An excluded content item with the specified Id does not exist - " + id);

            return new ExcludedContentItem(exContentImpl);
        }

        public IExcludedContentItem Create(string phrase)
        {
            if (string.IsNullOrWhiteSpace(phrase))
                throw new EdaApiException("Unable to create an item with empty content.");
            // The wrapper is built after AddExcludedContent, so it copies whatever Id and
            // DateModified the record holds once it has been added.
            var excontentImpl = new IXVARO.EdaData.NearDup.ExcludedContentItem() {Phrase = phrase};
            EdaCase.NearDuplicateModel.AddExcludedContent(excontentImpl);
            return new ExcludedContentItem(excontentImpl);
        }

        public void Delete(IEnumerable<int> idsToDelete)
        {
            // Unlike Update, there is no existence check here; the id list goes straight to the
            // model.
            EdaCase.NearDuplicateModel.DeleteExcludedContentItems(idsToDelete);
        }

        public void Update(IExcludedContentItem excludedContentItem)
        {
            if (string.IsNullOrWhiteSpace(excludedContentItem.Phrase))
                throw new EdaApiException("Unable to save an item with empty content.");

            // Checked before the call so that a missing id gets its own message rather than the
            // generic wrapped error below.
            if (EdaCase.NearDuplicateModel.GetExcludedContentItem(excludedContentItem.Id) == null)
                throw new EdaApiException($"An excluded content item with the specified Id does not exist - {excludedContentItem.Id}");

            // Any failure in the model is rethrown as EdaApiException, with the original kept as
            // the inner exception.
            try
            {
                EdaCase.NearDuplicateModel.UpdateExcludedContent(excludedContentItem.Id, excludedContentItem.Phrase);
            }
            catch (Exception ex)
            {
                throw new EdaApiException($"An error occurred updating the excluded content item. Id - {excludedContentItem.Id}", ex);
            }
        }
    }
}
