namespace CallaRo.Interfaces.ProgressReporting;

using System;
using System.Collections.Generic;

/// <summary>
/// Exposes various progress reports from the transfer.
/// </summary>
public interface ITransferProgressHandler
{
    /// <summary>
    /// Occurs when a statistic is reported by the file transfer.
    /// </summary>
    IProgress<TransferJobStatistics> Statistics { get; }

    /// <summary>
    /// Occurs when a file transfer has an error.
    /// </summary>
    IProgress<TransferItemState> FailedItem { get; }

    /// <summary>
    /// Occurs when a file transfer is skipped.
    /// </summary>
    IProgress<TransferItemState> SkippedItem { get; }

    /// <summary>
    /// Occurs when a file transfer is complete.
    /// </summary>
    IProgress<TransferItemState> SucceededItem { get; }

    /// <summary>
    /// Occurs when a progress is available for a transfer.
    /// </summary>
    IProgress<IReadOnlyCollection<StepProgress>> ProgressSteps { get; }
}

/// <summary>
/// Represents a builder for the <see cref="ITransferProgressHandler"/>.
/// </summary>
public interface ITransferProgressHandlerBuilder
{
    /// <summary>
    /// Defines an action for when an item succeeds.
    /// </summary>
    /// <param name="action">An action that handles processing for when an item succeeds.</param>
    /// <returns>The same handler.</returns>
    ITransferProgressHandlerBuilder OnSucceededItem(Action<TransferItemState> action);

    /// <summary>
    /// Defines an action for when an item fails.
    /// </summary>
    /// <param name="action">An action that handles processing for when an item fails.</param>
    /// <returns>The same handler.</returns>
    ITransferProgressHandlerBuilder OnFailedItem(Action<TransferItemState> action);

    /// <summary>
    /// Defines an action for when an item is skipped.
    /// </summary>
    /// <param name="action">An action that handles processing for when an item is skipped.</param>
    /// <returns>The same handler.</returns>
    ITransferProgressHandlerBuilder OnSkippedItem(Action<TransferItemState> action);

    /// <summary>
    /// Defines an action for when statistics are reported.
    /// </summary>
    /// <param name="action">An action that handles processing for when a statistic is reported.</param>
    /// <returns>The same handler.</returns>
    ITransferProgressHandlerBuilder OnStatistics(Action<TransferJobStatistics> action);

    /// <summary>
    /// Defines an action for when the progress steps are reported.
    /// </summary>
    /// <param name="action">An action that handles processing for when the progress steps are reported.</param>
    /// <returns>The same handler.</returns>
    ITransferProgressHandlerBuilder OnProgressSteps(Action<IReadOnlyCollection<StepProgress>> action);

    /// <summary>
    /// Creates a full-fledged progress handler.
    /// </summary>
    /// <returns>A handler that exposes various progress reports from the transfer.</returns>
    ITransferProgressHandler Create();
}
