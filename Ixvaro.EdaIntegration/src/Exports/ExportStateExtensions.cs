/*
 * Translates export states both ways between the EDA data layer and the integration contract;
 * three states map one to one, and everything else collapses to a default.
 */
using EdaIntegrationContract.Exports;

namespace Ixvaro.EdaIntegration.Exports
{
  internal static class ExportStateExtensions
  {
    public static ExportState FromEda(this IXVARO.EdaData.ExportState exportState)
    {
      switch (exportState)
      {
        case IXVARO.EdaData.ExportState.Processing:
          return ExportState.InProgress;
        case IXVARO.EdaData.ExportState.Cancelling:
          return ExportState.Stopping;
        case IXVARO.EdaData.ExportState.Complete:
          return ExportState.Complete;
        // Any EDA state other than Processing, Cancelling or Complete reports as Pending.
        default:
          return ExportState.Pending;
      }
    }

    public static IXVARO.EdaData.ExportState ToEda(this ExportState exportState)
    {
      switch (exportState)
      {
        case ExportState.InProgress:
          return IXVARO.EdaData.ExportState.Processing;
        case ExportState.Stopping:
          return IXVARO.EdaData.ExportState.Cancelling;
        case ExportState.Complete:
          return IXVARO.EdaData.ExportState.Complete;
        // Pending and any other unlisted state become New, so an unlisted EDA state round-trips to
        // New.
        default:
          return IXVARO.EdaData.ExportState.New;
      }
    }
  }
}
