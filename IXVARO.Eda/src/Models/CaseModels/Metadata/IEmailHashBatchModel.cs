/*
 * Declares a batch contract for email hash items, with a settable processing session id, bulk and
 * one-at-a-time input, clearing and a completion call.
 */
using System.Collections.Generic;

namespace IXVARO.Eda.Models.CaseModels.Metadata
{
    public interface IEmailHashBatchModel
    {
        int ProcessingSessionId { get; set; }
        void BatchLoadData(IEnumerable<EdaData.Emails.HashItem> batch);
        void ClearBatchData();
        void Complete();
        void QueueHashToAdd(EdaData.Emails.HashItem item);
    }
}
