/*
 * Hooks used by CaseManager.Create: PrepareForCaseCreation runs before validation and database
 * creation, and ApplyPostCreationChanges runs after the listing and settings file are saved.
 */
using Ixvaro.EdaIntegration.Case;
using IXVARO.Eda.Models.Management;

namespace Ixvaro.EdaIntegration
{
    internal interface IProcessingTypeCaseInitializer
    {
        void ApplyPostCreationChanges(Case.Case apiCase, CaseCreateOptions options);
        void PrepareForCaseCreation(CaseCreateOptions options);
    }
}
