using System.Collections.Generic;
using IXVARO.EdaData;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    /// <summary>
    /// Defines the Exceptions batch data model class for batch delete operations.
    /// </summary>
    internal sealed class ExceptionsBatchModel : IExceptionsBatchModel
    {
        private readonly IExceptionsModel ExceptionModel;
        private readonly EdaExceptionType ExceptionType;
        private readonly List<int> IdsToProcess;
        internal ExceptionsBatchModel(IExceptionsModel exceptionModel, EdaExceptionType exceptionType)
        {
            ExceptionModel = exceptionModel;
            ExceptionType = exceptionType;
            IdsToProcess = new List<int>();
        }
        /// <summary>
        /// Adds an exception ID to be batch-deleted when the Complete method is invoked.
        /// </summary>
        /// <param name="id">Exception ID</param>
        public void AddForBatchDelete(int id)
        {
            // Duplicate ids are kept as separate entries in the list.
            IdsToProcess.Add(id);
            // Deletion is flushed every 1000 ids, which bounds the size of each delete call. Ids
            // staged after a flush cannot be taken back by RemoveFromBatchDelete.
            if (IdsToProcess.Count >= 1000)
            {
                ExceptionModel.DeleteExceptions(ExceptionType, IdsToProcess);
                ResetForNextBatch();
            }
        }
        /// <summary>
        /// Performs a batch-delete of previously staged exceptions
        /// </summary>
        public void Complete()
        {
            // Nothing staged means no delete call is made.
            if (IdsToProcess.Count == 0)
                return;

            ExceptionModel.DeleteExceptions(ExceptionType, IdsToProcess);
            ResetForNextBatch();
        }
        /// <summary>
        /// Removes a provided exception ID from the stage for batch-delete
        /// </summary>
        /// <param name="id">ID of the exception removed from deletion</param>
        public void RemoveFromBatchDelete(int id)
        {
            // Only the first occurrence of a duplicated id is removed, and ids already flushed are
            // unaffected.
            IdsToProcess.Remove(id);
        }

        private void ResetForNextBatch()
        {
            IdsToProcess.Clear();
        }
    }
}
