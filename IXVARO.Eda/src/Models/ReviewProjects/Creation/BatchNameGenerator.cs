/*
 * Builds batch display names from an ordinal, a batching type and an optional group name.
 * Custodian needs the name and gives "CustodianA - 2". The sortable types fall back to "Batch" and
 * give "Batch 3". AllDocuments returns the enum's description and ignores the ordinal. Any other
 * type throws.
 */
using System;
using VELMELIA.GenUtils.Extensions;
using IXVARO.Eda.Review;

namespace IXVARO.Eda.Models.ReviewProjects.Creation
{
	internal class BatchNameGenerator : IBatchNameGenerator
	{
		public string GenerateBatchName(int batchOrdinal, BatchingTypes batchingType, string groupNameSeed = null)
		{
			switch (batchingType)
			{
				case BatchingTypes.Custodian:

					// A blank or whitespace custodian name is rejected rather than producing a
					// name like " - 1".
					if (string.IsNullOrWhiteSpace(groupNameSeed))
					{
						throw new ArgumentException($"Expected a custodian name with the batch type {batchingType}" , nameof(groupNameSeed));
					}

					return $"{groupNameSeed} - {batchOrdinal}";

				case BatchingTypes.DocumentID:
				case BatchingTypes.Randomized:
				case BatchingTypes.Priority:
				case BatchingTypes.DocumentCreatedDate:

					if (string.IsNullOrWhiteSpace(groupNameSeed))
					{
						groupNameSeed = "Batch";
					}

					return $"{groupNameSeed} {batchOrdinal}";

				case BatchingTypes.AllDocuments:
					return batchingType.GetDescription();

				default:
					throw new ArgumentOutOfRangeException(nameof(batchingType), batchingType, $"The {batchingType} is not supported by this method.");
			}
		}
	}
}
