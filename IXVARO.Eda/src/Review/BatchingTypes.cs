/*
 * Lists the ways documents can be split into review batches; the byte values start at 1, and each
 * Description attribute holds the display text.
 */
using System.ComponentModel;

namespace IXVARO.Eda.Review
{
    public enum BatchingTypes : byte
    {
        [Description("Custodian")]
        Custodian = 1,
        [Description("Document Id")]
        DocumentID = 2,
        [Description("Randomized")]
        Randomized = 3,
        [Description("All Documents")]
        AllDocuments = 4,
        [Description("Prioritized Review from Brainspace")]
        Priority = 5,
        [Description("Document Created Date")]
        DocumentCreatedDate = 6
    }
}
