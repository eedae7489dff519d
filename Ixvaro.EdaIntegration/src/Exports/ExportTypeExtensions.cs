using EdaIntegrationContract;
using EdaIntegrationContract.Exports;

namespace Ixvaro.EdaIntegration.Exports
{
  internal static class ExportTypeExtensions
  {
    /// <summary>
    /// EDA Native means the API's IxvaroDirect; unlisted types throw rather than defaulting.
    /// </summary>
    public static ExportType FromEda(this IXVARO.EdaData.ExportType exportType)
    {
      switch (exportType)
      {
        case IXVARO.EdaData.ExportType.Images:
          return ExportType.Imaging;
        case IXVARO.EdaData.ExportType.Native:
          return ExportType.IXVARODirect;
        case IXVARO.EdaData.ExportType.Pdf:
          return ExportType.Pdf;
        default:
          throw new EdaApiException("Unknown EDA export type");
      }
    }

    public static IXVARO.EdaData.ExportType ToEda(this ExportType exportType)
    {
      switch (exportType)
      {
        case ExportType.Imaging:
          return IXVARO.EdaData.ExportType.Images;
        case ExportType.IXVARODirect:
          // IxvaroDirect is created as EDA Native, which is separate from the IxvaroDirect type that
          // listing hides.
          return IXVARO.EdaData.ExportType.Native;
        case ExportType.Pdf:
          return IXVARO.EdaData.ExportType.Pdf;
        default:
          throw new EdaApiException("Unknown export type");
      }
    }
  }
}
