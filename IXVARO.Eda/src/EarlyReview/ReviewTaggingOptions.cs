/*
 * Byte-sized choice between showing no extra tags and showing a predefined list of extra tags.
 */
using System.ComponentModel;

namespace IXVARO.Eda.EarlyReview
{
    public enum ReviewTaggingOptions : byte
    {
        [Description("Do not show additional tags")]
        None,
        [Description("Show the following additional tags")]
        PreDefined
    }
}
