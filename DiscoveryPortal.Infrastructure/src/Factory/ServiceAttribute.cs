using System;

namespace DiscoveryPortal.Infrastructure.Factory
{
    /// <summary>
    /// Names the service a class is registered as (AddPortalInfrastructure registers it so).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    internal sealed class ServiceAttribute<TService> : Attribute
    {
        public Type ServiceType => typeof(TService);
    }
}
