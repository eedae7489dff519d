/*
 * Contract with two parameterless checks: whether activation is possible and whether undocking is
 * possible.
 */
using IXVARO.Licensing.Models;
using IXVARO.Licensing.Services.Config;
using IXVARO.Licensing.Services;
using IXVARO.Licensing.Services.Comment;

namespace IXVARO.Licensing.Sentinel.Rms.Activations
{
    internal interface IRmsCanActivate
    {
        bool CanActivate();

        bool CanUndock();

    }
}
