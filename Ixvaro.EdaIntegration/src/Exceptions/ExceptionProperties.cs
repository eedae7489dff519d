/*
 * Holds the exception-related case setting ExceptionsForConditionalAnalysis. It is read from the
 * case's properties on construction and written back only by CopyTo, which
 * ExceptionManager.UpdateProperties calls.
 */
using Ixvaro.EdaIntegration.Case;
using EdaIntegrationContract.Exceptions;
using IXVARO.Eda.Models;

namespace Ixvaro.EdaIntegration.Exceptions
{
    public class ExceptionProperties : CasePropertiesGroup, IExceptionProperties
    {
        private readonly IEdaCase EdaCase;

        internal ExceptionProperties(IEdaCase edaCase)
        {
            EdaCase = edaCase;
            var sourceCaseProperties = EdaCase.Properties;

            // Values set on this object later do not reach the case until CopyTo runs.
            ExceptionsForConditionalAnalysis = sourceCaseProperties.ExceptionsForConditionalAnalysis;
        }

        public bool ExceptionsForConditionalAnalysis { get; set; }

        internal override void CopyTo(IXVARO.Eda.CaseProperties caseProperties)
        {
            caseProperties.ExceptionsForConditionalAnalysis = ExceptionsForConditionalAnalysis;
        }
    }
}
