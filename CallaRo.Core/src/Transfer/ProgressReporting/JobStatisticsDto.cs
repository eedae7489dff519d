/*
 * Init-only progress record that pairs job statistics with the reporting source, an optional
 * percentage that may be null, and the step state.
 */
using CallaRo.Core.Transfer.ProgressReporting;
using CallaRo.Interfaces.ProgressReporting;

namespace CallaRo.Core.Transfer.ProgressReporting;

internal class JobStatisticsDto
{
    public TransferJobStatistics Statistics { get; init; }
    
    public ProgressSource Sender { get; init; }

    public float? PercentageProgress { get; init; }

    public TransferStepState StepState { get; init; }
}
