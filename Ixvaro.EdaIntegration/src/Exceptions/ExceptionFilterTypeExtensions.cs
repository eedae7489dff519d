/*
 * Converts exception filter types between the IXVARO.EdaData enum and the contract enum, in both
 * directions, with member-by-member switches, so the two enums' numeric values never need to line
 * up.
 */
using EdaIntegrationContract;
using EdaIntegrationContract.Exceptions;

namespace Ixvaro.EdaIntegration.Exceptions {
	internal static class ExceptionFilterTypeExtensions {
		public static ExceptionFilterType FromEdaExceptionFilterType(this IXVARO.EdaData.ExceptionFilterType edaFilterType) {
			switch (edaFilterType) {
				case IXVARO.EdaData.ExceptionFilterType.Analysis:
					return ExceptionFilterType.Analysis;
				case IXVARO.EdaData.ExceptionFilterType.Discovery:
					return ExceptionFilterType.Discovery;
				case IXVARO.EdaData.ExceptionFilterType.Processing:
					return ExceptionFilterType.Processing;
				case IXVARO.EdaData.ExceptionFilterType.Export:
					return ExceptionFilterType.Export;
				// Any value outside the four mapped members, such as an integer cast to the enum,
				// throws EdaApiException rather than producing a result.
				default:
					throw new EdaApiException("Unknown EDA exception filter type");
			}
		}

	    /// <summary>
	    /// Inverse of FromEdaExceptionFilterType: for each of the four members, converting one way
	    /// and back returns the starting value, for example Export to Export to Export.
	    /// </summary>
	    public static IXVARO.EdaData.ExceptionFilterType ToEdaExceptionFilterType(this ExceptionFilterType filterType) {
		    switch (filterType) {
				case ExceptionFilterType.Analysis:
					return IXVARO.EdaData.ExceptionFilterType.Analysis;
				case ExceptionFilterType.Discovery:
					return IXVARO.EdaData.ExceptionFilterType.Discovery;
				case ExceptionFilterType.Processing:
					return IXVARO.EdaData.ExceptionFilterType.Processing;
				case ExceptionFilterType.Export:
					return IXVARO.EdaData.ExceptionFilterType.Export;
				default:
					throw new EdaApiException("Unknown exception filter type");
			}
		}
	}
}
