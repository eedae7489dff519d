/*
 * Contract for a monitor started for one server with a checkout validator, then stopped.
 */
using IXVARO.Licensing.Sentinel.Rms.Licenses;

namespace IXVARO.Licensing.Services.Feature
{
    internal interface ICheckOutValidatorMonitor
    {
        void Start(string server, IRmsCheckOutValidator validator);

        void Stop();
    }
}
