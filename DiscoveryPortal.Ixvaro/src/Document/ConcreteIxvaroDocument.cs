/*
 * Declares three enums for documents: deduplication state, processing-session state, and the kind
 * of mail store or file source a document came from.
 */
namespace DiscoveryPortal.Ixvaro.Document
{
    public enum DupeStatus
    {
        NotDeduped,
        PrimaryDuplicate,
        ChildDuplicate,
        NotDuplicate
    }

    public enum EdSessionStatus
    {
        Nothing,
        Inventorying,
        /// <summary>
        /// Inventorying is 1, so setting Processing to 3 leaves 2 without a name; the members after
        /// it count on to Cancelled 4, Aborted 5 and Completed 6.
        /// </summary>
        Processing = 3,
        Cancelled,
        Aborted,
        Completed
    }

    public enum EdSourceType 
    {
        EdocFolder,
        OutlookMailFolder,
        OutlookMailStore,
        LotusMailStore,
        GroupwiseMailstore,
        FileCollection,
        FileList,
        OutlookExpress,
        Mbox,
        Thunderbird,
        Groupwise,
        Pegasus,
        Eudora
    }
}
