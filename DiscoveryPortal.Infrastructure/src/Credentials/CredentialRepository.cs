/*
 * Reads and writes credential objects in either the per-user data store or a per-job store built
 * by DataStoreFactory. Each credential type maps to a store key through GetApplication, so the
 * type used to read must resolve to the same key as the runtime type that was stored. Every public
 * method times itself with a Stopwatch and logs the duration at debug level in a finally block, so
 * the timing is logged even when the call throws.
 */
using System;
using System.Diagnostics;
using DiscoveryPortal.Domain;
using DiscoveryPortal.Domain.Jobs;
using VELMELIA.Logging;
using DiscoveryPortal.Infrastructure.Store;

namespace DiscoveryPortal.Infrastructure.Credentials
{
    internal class CredentialRepository : ICredentialRepository
    {
        private readonly IUserDataStore dataStore;
        private readonly DataStoreFactory factory;

        public CredentialRepository(DataStoreFactory factory, IUserDataStore dataStore)
        {
            this.factory = factory;
            this.dataStore = dataStore;
        }

        public T Get<T>() where T : DiscoveryPortal.Domain.Credentials
        {
            var stopwatch = Stopwatch.StartNew();
            try
            {
                // Keyed by the static type argument, whereas Store keys by the runtime type of the
                // object passed in.
                var application = GetApplication(typeof(T));

                return dataStore.Read<T>(application);
            }
            finally
            {
                Log.Debug($"CredentialRepository.Get<{typeof(T)}>() completed in {stopwatch.ElapsedMilliseconds}ms.");
            }
        }

        public T GetJobCredentials<T>(JobDefinitionId jobDefinitionId) where T : DiscoveryPortal.Domain.Credentials
        {
            var stopwatch = Stopwatch.StartNew();
            try
            {
                var application = GetApplication(typeof(T));
                // A job store is created from the factory on every call rather than kept between
                // calls.
                return factory.CreateJobStore(jobDefinitionId).Read<T>(application);
            }
            finally
            {
                Log.Debug($"CredentialRepository.GetJobCredentials<{typeof(T)}>() completed in {stopwatch.ElapsedMilliseconds}ms.");
            }
        }

        public void Store(DiscoveryPortal.Domain.Credentials credentials)
        {
            var stopwatch = Stopwatch.StartNew();
            try
            {
                // GetType uses the runtime type, so a subclass is keyed by its own name. A null
                // argument throws here, and the duration is still logged.
                var application = GetApplication(credentials.GetType());

                dataStore.Store(application, credentials);
            }
            finally
            {
                Log.Debug($"CredentialRepository.Store() completed in {stopwatch.ElapsedMilliseconds}ms.");
            }
        }

        public void StoreJobCredentials(JobDefinitionId jobDefinitionId, DiscoveryPortal.Domain.Credentials credentials)
        {
            var stopwatch = Stopwatch.StartNew();
            try
            {
                var application = GetApplication(credentials.GetType());

                factory.CreateJobStore(jobDefinitionId)
                       .Store(application, credentials);
            }
            finally
            {
                Log.Debug($"CredentialRepository.StoreJobCredentials() completed in {stopwatch.ElapsedMilliseconds}ms.");
            }
        }

        /// <summary>
        /// Two credential types are matched by simple name, so a type called ReviewCredentials or
        /// RelativityLoginCredentials in any namespace gets the named application key. All other
        /// types fall back to their namespace-qualified name.
        /// </summary>
        private SecureApplicationSettings GetApplication(Type type)
        {
            switch (type.Name)
            {
                case "ReviewCredentials":
                    return new SecureApplicationSettings(SecureApplicationSettings.Application.ReviewLogin);
                case "RelativityLoginCredentials":
                    return new SecureApplicationSettings(SecureApplicationSettings.Application.RelativityLogin);
            }

            return new SecureApplicationSettings(type.FullName);
        }
    }
}
