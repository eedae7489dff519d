/*
 * Exposes lock code generation to the model layer, returning the string produced by the injected
 * generator's parameterless Generate call.
 */
using IXVARO.Licensing.Sentinel.Rms.LockCode;

namespace IXVARO.Licensing.Models
{
    internal class LockCodeGeneratorModel : ILockCodeGeneratorModel
    {
        private readonly ILockCodeGenerator LockingCodeGenerator;

        public LockCodeGeneratorModel(ILockCodeGenerator lockingCodeGenerator)
        {
            LockingCodeGenerator = lockingCodeGenerator;
        }

        public string Generate(LockCodeSelector selector)
        {
            return LockingCodeGenerator.Generate();
        }
    }
}
