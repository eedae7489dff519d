/*
 * Answers the two activation questions by passing each call straight to the injected
 * IRmsCanActivate, adding no state or logic of its own.
 */
using IXVARO.Licensing.Sentinel.Rms.Activations;

namespace IXVARO.Licensing.Models
{
    internal class CanActivateModel : ICanActivateModel
    {
        private readonly IRmsCanActivate RmsCanActivate;

        public CanActivateModel(IRmsCanActivate rmsCanActivate)
        {
            RmsCanActivate = rmsCanActivate;
        }

        public bool CanActivate()
        {
            return RmsCanActivate.CanActivate();
        }

        public bool CanUndock()
        {
            return RmsCanActivate.CanUndock();
        }
    }
}
