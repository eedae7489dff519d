/*
 * Builds the machine and user data stores on first use and runs their migrators against them once.
 * It also registers the factory and the stores with dependency injection, so every consumer
 * resolves the stores through one shared factory instance.
 */
using System;
using DiscoveryPortal.Common;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Infrastructure.Store.Migrations;
using DiscoveryPortal.Infrastructure.Store.Migrations.UserStore;
using VELMELIA.Logging;
using Microsoft.Extensions.DependencyInjection;

// ReSharper disable once CheckNamespace
namespace DiscoveryPortal.Infrastructure.Store
{
    internal sealed class DataStoreFactory
    {
        /// <summary>
        /// The Lazy holders make creation and migration happen once per factory, and with the
        /// default Lazy mode concurrent first readers wait for the same instance.
        /// </summary>
        private readonly Lazy<IMachineDataStore> machineDataStoreCreator;
        private readonly Lazy<IUserDataStore> userDataStoreCreator;

        private readonly IServiceProvider services;
        private readonly IJsonConvert jsonConvert;

        public DataStoreFactory(IServiceProvider services)
        {
            this.services = services;
            // These delegates run only on first access to the properties, after the constructor
            // has finished and jsonConvert is set.
            this.machineDataStoreCreator = new Lazy<IMachineDataStore>(this.CreateMachineDataStore);
            this.userDataStoreCreator = new Lazy<IUserDataStore>(this.CreateUserDataStore);
            this.jsonConvert = services.GetService<IJsonConvert>();
        }

        public IMachineDataStore MachineDataStore => this.machineDataStoreCreator.Value;

        public IUserDataStore UserDataStore => this.userDataStoreCreator.Value;

        public static void RegisterDataStores(IServiceCollection services)
        {
            services.AddSingleton<DataStoreFactory>();
            services.AddTransient<MachineDataStoreMigrator>();
            services.AddTransient<MigrateToRecords>();
            services.AddTransient<UserDataStoreMigrator>();
            services.AddSingleton(s => s.GetRequiredService<DataStoreFactory>().UserDataStore);
            // This is registered as transient, but it still resolves to the singleton factory's
            // cached instance, so every request gets the same store.
            services.AddTransient(s => s.GetRequiredService<DataStoreFactory>().MachineDataStore);
        }

        public IDataStore CreateJobStore(JobDefinitionId jobDefinitionId)
        {
            // Unlike the machine and user stores, a new job store is built on every call and is
            // not cached.
            return JobDataStore.Create(jobDefinitionId, this.jsonConvert);
        }

        private IMachineDataStore CreateMachineDataStore()
        {
            var dataStore = new MachineDataStore(this.jsonConvert);
            var migrator = this.services.GetRequiredService<MachineDataStoreMigrator>();
            // A migration failure is logged and the store is returned anyway, in whatever state
            // the migrator left it, so startup continues.
            try
            {
                migrator.Migrate(dataStore);
            }
            catch (Exception ex)
            {
                Log.Warning($"Failed to apply migrations, error: {ex.ToLogMessage()}");
            }

            return dataStore;
        }

        private IUserDataStore CreateUserDataStore()
        {
            var dataStore = new UserDataStore(this.jsonConvert);
            var migrator = this.services.GetService<UserDataStoreMigrator>();
            try
            {
                migrator.Migrate(dataStore);
            }
            catch (Exception ex)
            {
                Log.Warning($"Failed to apply migrations, error: {ex.ToLogMessage()}");
            }

            return dataStore;
        }
    }
}
