/*
 * Defines a step that turns a transfer job result into a summarized result.
 */
using CallaRo.Interfaces.ProgressReporting;

namespace CallaRo.Azure.Interfaces.Transfer;

internal interface ITransferJobSummarizer
{
    TransferJobResult Summarize(TransferJobResult transferResult);
}
