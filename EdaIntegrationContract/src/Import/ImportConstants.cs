/*
 * Holds a shared limit on custodian name length.
 */
namespace EdaIntegrationContract.Import
{
    public static class ImportConstants
    {
        /// <summary>
        /// As a C# const, this value is copied into each assembly that uses it at compile time, so
        /// a change reaches those assemblies only after they are rebuilt.
        /// </summary>
        public const int MaxCustodianNameLength = 50;
    }
}
