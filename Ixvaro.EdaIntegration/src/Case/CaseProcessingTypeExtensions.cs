/*
 * Converts between the contract's case processing type and the core processing type. Each of the
 * three known values maps to the one of the same name. Any other value, such as an integer cast to
 * either enum, throws EdaApiException in both directions rather than picking a default.
 */
using EdaIntegrationContract.Case;
using IXVARO.Eda;

namespace Ixvaro.EdaIntegration.Case
{
    internal static class CaseProcessingTypeExtensions
    {
        public static CaseProcessingType FromEdaProcessingType(this ProcessingType processingType)
        {
            switch (processingType)
            {
                case ProcessingType.Eda:
                    return CaseProcessingType.Eda;
                case ProcessingType.TurboImport:
                    return CaseProcessingType.TurboImport;
                case ProcessingType.DalveVan:
                    return CaseProcessingType.DalveVan;
                // Reached for any value outside the three mapped cases.
                default:
                    throw new EdaIntegrationContract.EdaApiException("Unknown processing type");
            }
        }

        public static ProcessingType ToEdaProcessingType(this CaseProcessingType caseProcessingType)
        {
            switch (caseProcessingType)
            {
                case CaseProcessingType.Eda:
                    return ProcessingType.Eda;
                case CaseProcessingType.TurboImport:
                    return ProcessingType.TurboImport;
                case CaseProcessingType.DalveVan:
                    return ProcessingType.DalveVan;
                // Reached for any value outside the three mapped cases; CaseManager.Create calls
                // this, so an unknown environment processing type stops case creation.
                default:
                    throw new EdaIntegrationContract.EdaApiException("Unknown case processing type");
            }
        }
    }
}
