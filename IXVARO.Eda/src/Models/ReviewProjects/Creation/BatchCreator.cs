/*
 * Turns a set of inventory item ids into stored review batches, each a batch record plus its item
 * links. For AllDocuments, CreateBatches makes a single batch holding every id. Every other type
 * is mapped to a group sort, and the inventory model groups and sorts the ids.
 * CreatePreDefinedBatches then cuts each group into chunks sized by MaxBatchSize and stores one
 * named batch per chunk. When update is true, ordinals continue from the batches already counted
 * in the repository instead of restarting at 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VELMELIA.GenUtils.Extensions;
using IXVARO.Eda.Models.CaseModels.Metadata;
using IXVARO.Eda.Repositories;
using IXVARO.Eda.Review;
using IXVARO.EdaData;
using IXVARO.EdaData.Inventory;
using IXVARO.Eda.Repositories.Review;

namespace IXVARO.Eda.Models.ReviewProjects.Creation
{
	internal class BatchCreator : IBatchCreator
	{
		private readonly IBatchNameGenerator _batchNameGenerator;
		private readonly IBatchingTypeSortConverter _batchingTypeSortConverter;
		private readonly IReviewBatchItemRepository _reviewBatchItemRepository;
		private readonly IReviewBatchRepository _reviewBatchRepository;
		private readonly IInventoryItemModel inventoryItemModel;

		public BatchCreator(IEdaCase edaCase, IEdaCaseRepositoryFactory edaCaseRepositoryFactory,
			IBatchNameGenerator batchNameGenerator, IBatchingTypeSortConverter batchingTypeSortConverter)
		{
			inventoryItemModel = edaCase.InventoryItemModel;
			_batchNameGenerator = batchNameGenerator;
			_batchingTypeSortConverter = batchingTypeSortConverter;
			_reviewBatchItemRepository = edaCaseRepositoryFactory.CreateCaseRepository<IReviewBatchItemRepository>();
			_reviewBatchRepository = edaCaseRepositoryFactory.CreateCaseRepository<IReviewBatchRepository>();
		}

		public void CreateBatches(int batchReviewId, string createdBy, BatchConfig batchConfig,
			ICollection<int> sourceInventoryIds, int? parentReviewId, BatchSortDirection batchSortDirection, bool update)
		{
			// AllDocuments ignores MaxBatchSize and sortDirection: one batch with ordinal 1 whose
			// item count is the whole id collection.
			if (batchConfig.BatchType == BatchingTypes.AllDocuments)
			{
				var batchName = _batchNameGenerator.GenerateBatchName(1, batchConfig.BatchType);
				var newReviewBatch = _reviewBatchRepository.Create(batchReviewId, batchName, sourceInventoryIds.Count,
					createdBy);
				_reviewBatchItemRepository.CreateWithInventoryIds(newReviewBatch.Id, sourceInventoryIds.ToList(), parentReviewId);
			}
			else
			{
				var sortGroup = _batchingTypeSortConverter.Convert(batchConfig.BatchType);
				var inventoryItemIdGroupItemObjects =
					inventoryItemModel.GroupAndSortInventoryItemIds(sourceInventoryIds, sortGroup, batchSortDirection);
				CreatePreDefinedBatches(batchReviewId, batchConfig, inventoryItemIdGroupItemObjects, createdBy, parentReviewId, sortGroup, update);
			}
		}

		public void CreatePreDefinedBatches(int batchReviewId, BatchConfig batchConfig,
			IEnumerable<InventoryItemIdGroupItemObject> inventoryItemIdGroupItemObjects, string creator, int? parentReviewId,
			InventoryItemIdGroupSort batchGroup = InventoryItemIdGroupSort.Name, bool update = false, bool useGroupIdAsOrdinal = false)
		{
			// Keying on both GroupId and GroupName means two groups sharing a name but not an id
			// get separate batches and separate ordinal runs.
			var groups = inventoryItemIdGroupItemObjects.GroupBy(k => new {k.GroupId,k.GroupName});

			foreach (var group in groups)
			{
				// A new review starts each group at 1. On update, a Name (custodian) grouping
				// continues after that custodian's existing batch count, so a custodian with 2
				// batches gets 3 next. Other groupings continue after the review's total batch
				// count.
				var batchOrdinal = update ? (batchGroup.Equals(InventoryItemIdGroupSort.Name) ?
					_reviewBatchRepository.GetCustodianBatchCount(batchReviewId, group.Key.GroupName) + 1 :
					 _reviewBatchRepository.GetReviewBatchCount(batchReviewId) + 1) : 1; 

				IEnumerable<IList<InventoryItemIdGroupItemObject>> splitInventoryItems =
					group.Batch(batchConfig.MaxBatchSize);

				foreach (var splitInventoryItem in splitInventoryItems)
				{
					// With useGroupIdAsOrdinal, every chunk of the group is numbered with GroupId,
					// while batchOrdinal still advances unused.
					var batchCount = useGroupIdAsOrdinal ? group.Key.GroupId : batchOrdinal;
					var batchName = _batchNameGenerator.GenerateBatchName(batchCount, batchConfig.BatchType,
						group.Key.GroupName);
					var newReviewBatch =
						_reviewBatchRepository.Create(batchReviewId, batchName, splitInventoryItem.Count, creator);                    
					_reviewBatchItemRepository.CreateWithInventoryIds(newReviewBatch.Id,
						splitInventoryItem.Select(g => g.InventoryItemId).ToList(), parentReviewId);
					// The ordinal grows only within a group; the next group recomputes its start
					// at the ordinal calculation.
					batchOrdinal += 1;
				}
			}
		}
	}
}
