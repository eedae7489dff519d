/*
 * Overall states of a review, with display text in Description attributes. Values start at 1, so
 * an unset value of 0 matches no member.
 */
using System.ComponentModel;

namespace IXVARO.Eda.Review
{
    public enum ReviewStates : byte
    {
        [Description("Pending Review")]
        Pending = 1,
        [Description("Review In Progress")]
        InProgress = 2,
        [Description("Review Complete")]
        Complete = 3,
        [Description("Creation in progress")]
        CreationInProgress = 4,
        [Description("Review is Paused")]
        Paused = 5
    }
}
