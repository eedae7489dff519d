/*
 * Works out how many documents a review sample needs from the sampling type and the size of the
 * document pool, delegating statistical and percentage sizes to RandomSampleSizes.
 */
using System;
using IXVARO.Eda.Review;

namespace IXVARO.Eda.Models.Review
{
    public class SampleTypeCountGenerator : ISampleTypeCountGenerator
    {
        public int GetSampleDocumentCount(SamplingTypes sampleType, int totalDocuments,
            decimal percentOfDocuments = 0m, ConfidenceIntervals? confidenceInterval = null,
            ConfidenceLevels? confidenceLevel = null, int fixedDocumentCount = 0)
        {
            int sampleSize;
            
            switch (sampleType)
            {
                case SamplingTypes.Statistical:
                    // A missing confidence level or interval falls back to the enum's default
                    // value.
                    sampleSize = RandomSampleSizes.GetSampleSize(confidenceLevel.GetValueOrDefault(), confidenceInterval.GetValueOrDefault(), totalDocuments);
                    break;
                case SamplingTypes.Percentage:
                    sampleSize = RandomSampleSizes.GetSampleSize(Convert.ToDouble(percentOfDocuments), totalDocuments);
                    break;
                case SamplingTypes.FixedSize:
                    // The fixed count is taken as given and checked against the pool below.
                    sampleSize = fixedDocumentCount;
                    break;
                case SamplingTypes.AllDocuments:
                    sampleSize = totalDocuments;
                    break;
                default:
                    // Unknown sampling types give a sample of 0.
                    sampleSize = 0;
                    break;
            }

            // A sample larger than the pool throws, for example a fixed size of 500 against 300
            // documents. A sample equal to the pool passes.
            if (totalDocuments < sampleSize)
            {
                throw new ReviewSampleGenerationException("There are fewer documents in the selected document set than needed for the sampling.");
            }

            return sampleSize;
        }
    }
}
