/*
 * Contract that produces a lock code string for a selector; the selector enum has only Default.
 */
namespace IXVARO.Licensing.Models
{
    internal interface ILockCodeGeneratorModel
    {
        string Generate(LockCodeSelector selector);
    }

    internal enum LockCodeSelector
    {
        Default,
    }
}
