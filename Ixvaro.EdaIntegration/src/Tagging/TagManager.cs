/*
 * Case-scoped tag operations that forward to the case's tagging model and return Tag wrappers.
 * Lookups by id or by name throw EdaApiException instead of returning null. Create wraps any
 * failure in EdaApiException and keeps the cause as the inner exception.
 */
using EdaIntegrationContract;
using EdaIntegrationContract.Tagging;
using IXVARO.Eda.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixvaro.EdaIntegration.Tagging
{
    public class TagManager : ITagManager
    {
        private readonly IEdaCase EdaCase;

        internal TagManager(IEdaCase edaCase)
        {
            EdaCase = edaCase;
        }

        public IEnumerable<ITag> All()
        {
            // The result is deferred, so tags are wrapped when it is enumerated, once per
            // enumeration.
            return EdaCase.TaggingModel.GetAllTags().Select(tag => new Tag(tag));
        }

        public ITag ById(int id)
        {
            var tag = EdaCase.TaggingModel.GetTag(id);

            if (tag == null)
            {
                throw new EdaApiException($"A tag with the specified Id does not exist - {id}");
            }

            return new Tag(tag);
        }

        public ITag ByName(string tagName)
        {
            var tag = EdaCase.TaggingModel.GetTag(tagName);

            if (tag == null)
            {
                throw new EdaApiException($"A tag with the specified name does not exist - {tagName}");
            }

            return new Tag(tag);
        }

        public ITag Create(string tagName)
        {
            try
            {
                // A tag returned with a blank name would also fail in the Tag constructor and be
                // wrapped here.
                return new Tag(EdaCase.TaggingModel.CreateTag(tagName));
            }
            catch (Exception ex)
            {
                throw new EdaApiException("An error occurred creating tag.", ex);
            }
        }

        public void Delete(IEnumerable<int> idsToDelete)
        {
            // An empty sequence returns without calling the model, while a null sequence makes Any
            // throw ArgumentNullException. The sequence is enumerated once by Any and again by
            // DeleteTags.
            if (!idsToDelete.Any())
            {
                return;
            }

            EdaCase.TaggingModel.DeleteTags(idsToDelete);
        }

        public int AddTagToImportSetItems(int importSetId, int tagId)
        {
            // The import set id is passed as the import session id, and the model's int result is
            // returned unchanged.
            return EdaCase.TaggingModel.AddTagToImportSessionItems(importSetId, tagId);
        }
    }
}
