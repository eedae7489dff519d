/*
 * A null check written as an extension method, so it can be called on a null environment
 * reference.
 */
using IXVARO.Eda.Models;

namespace IXVARO.Eda
{
    public static class ManagementExtensions
    {
        public static bool Valid(this IEdaEnvironment edaEnvironment)
        {
            return edaEnvironment != null;
        }
    }
}
