/*
 * Checks a TValidated value and gives either a pass or fail answer or its TError errors.
 */
using System.Collections.Generic;

namespace Relativity.TransferApi.Azure.Interfaces.Validators
{
    internal interface IValidationRule<TValidated, TError>
    {
        bool IsValid(TValidated arg);
        
        IEnumerable<TError> GetErrors(TValidated arg);
    }
}
