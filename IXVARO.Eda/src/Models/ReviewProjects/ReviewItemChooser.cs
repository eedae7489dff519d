/*
 * Picks which inventory item ids go into a review. The sample size comes from the sample type
 * count generator, and that many ids are then taken from the input collection.
 */
using System.Collections.Generic;
using System.Linq;
using VELMELIA.GenUtils.Extensions;
using IXVARO.Eda.Models.Review;
using IXVARO.Eda.Review;

namespace IXVARO.Eda.Models.ReviewProjects
{
    internal class ReviewItemChooser : IReviewItemChooser
    {
        private readonly ISampleTypeCountGenerator _sampleTypeCountGenerator;

        public ReviewItemChooser(ISampleTypeCountGenerator sampleTypeCountGenerator)
        {
            _sampleTypeCountGenerator = sampleTypeCountGenerator;
        }

        public ICollection<int> ChooseDocuments(
            ICollection<int> reviewInventoryItemIds, 
            SamplingTypes samplingType, 
            decimal? percentDocuments, 
            ConfidenceIntervals? confidenceInterval, 
            ConfidenceLevels? confidenceLevel, 
            int? fixedDocumentCount)
        {
            // A missing percentage or fixed count is passed to the generator as 0.
            var numberOfDocuments = _sampleTypeCountGenerator.GetSampleDocumentCount(
                samplingType,
                reviewInventoryItemIds.Count,
                percentDocuments ?? 0,
                confidenceInterval,
                confidenceLevel,
                fixedDocumentCount ?? 0);

            IEnumerable<int> itemsToTake = reviewInventoryItemIds;

            // Only statistical sampling goes through Shuffle. FixedSize and AllDocuments take ids
            // in the collection's own enumeration order.
            if (samplingType.Equals(SamplingTypes.Statistical))
            {
                itemsToTake = reviewInventoryItemIds.Shuffle();
            }

            // Take stops at the end of the input, so a count above the number of ids returns all
            // of them, and a count of 0 or less returns an empty list.
            return itemsToTake.Take(numberOfDocuments).ToList();
        }
    }
}
