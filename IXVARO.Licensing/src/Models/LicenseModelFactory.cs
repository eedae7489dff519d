/*
 * Builds each ILicenseModel with a check-out monitor tied to the caller's connection-lost
 * callback, resolving both from the injected TinyIoC container.
 */
using System.Collections.Generic;

using IXVARO.Licensing.Services.Feature;
using TinyIoC;

namespace IXVARO.Licensing.Models
{
    internal class LicenseModelFactory : ILicenseModelFactory
    {
        private readonly TinyIoCContainer _container;

        public LicenseModelFactory(TinyIoCContainer container)
        {
            _container = container;
        }
        
        public ILicenseModel Create(IConnectionLostCallback connectionLostCallback)
        {
            // The key must match LicenseModel's constructor parameter name, otherwise the override
            // does not reach that parameter.
            var parameters = new NamedParameterOverloads
            {
                { "checkOutValidatorMonitor", CreateCheckoutMonitor(connectionLostCallback) }
            };
            return _container.Resolve<ILicenseModel>( parameters);
        }

        /// <summary>
        /// Resolves the monitor with the callback overridden by name, so every model created here
        /// is bound to the callback passed to Create.
        /// </summary>
        private ICheckOutValidatorMonitor CreateCheckoutMonitor( IConnectionLostCallback connectionLostCallback )
        {
            var parameters = NamedParameterOverloads.FromIDictionary(new Dictionary<string, object>
            {
                { "connectionLostCallback", connectionLostCallback }
            });
            return _container.Resolve<ICheckOutValidatorMonitor>( parameters );
            
        }
    }
}
