/*
 * Maps each batching type that splits documents into groups to the inventory group sort used for
 * grouping; Custodian groups by name. AllDocuments has no mapping and throws, which matches
 * BatchCreator converting only non-AllDocuments types.
 */
using System;
using VELMELIA.GenUtils.Extensions;
using IXVARO.Eda.Review;
using IXVARO.EdaData;

namespace IXVARO.Eda.Models.ReviewProjects.Creation
{
	internal sealed class BatchingTypeSortConverter : IBatchingTypeSortConverter
	{
		public InventoryItemIdGroupSort Convert(BatchingTypes batchType)
		{
			switch (batchType)
			{
				case BatchingTypes.Custodian:
					return InventoryItemIdGroupSort.Name;
				case BatchingTypes.DocumentID:
					return InventoryItemIdGroupSort.DocumentID;
				case BatchingTypes.Randomized:
					return InventoryItemIdGroupSort.Random;
				case BatchingTypes.Priority:
					return InventoryItemIdGroupSort.Priority;
				case BatchingTypes.DocumentCreatedDate:
					return InventoryItemIdGroupSort.DocumentCreatedDate;
				default:
					throw new ArgumentOutOfRangeException(nameof(batchType), batchType, null);
			}
		}
	}
}
