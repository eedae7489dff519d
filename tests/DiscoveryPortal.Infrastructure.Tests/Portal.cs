using System;
using System.IO;
using System.Reflection;
using DiscoveryPortal.Common;
using DiscoveryPortal.Infrastructure;
using DiscoveryPortal.Ixvaro;
using DiscoveryPortal.Jobs;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

// The stores live under the program's fixed data folders (Paths); every test points them at its
// own temporary folder, so the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DiscoveryPortal.Infrastructure.Tests
{
    /// <summary>
    /// The portal's services joined as the program's start (025 Services) joins them, on a
    /// temporary data folder: the settings readers and the IXVARO API it registers itself, then
    /// AddPortalInfrastructure, then the JSON converters.
    /// </summary>
    internal sealed class Portal : IDisposable
    {
        private static readonly object gate = new();
        private static bool convertersAdded;

        public Portal(Action<IServiceCollection> extra = null)
        {
            Root = Path.Combine(Path.GetTempPath(), "p032-" + Guid.NewGuid().ToString("N"));
            PointPathsAt(Root);
            Services = Build(extra);
        }

        public string Root { get; }

        public IServiceProvider Services { get; private set; }

        public T Get<T>() => Services.GetRequiredService<T>();

        /// <summary>Another start of the program on the same data folder (a second user or process).</summary>
        public IServiceProvider Build(Action<IServiceCollection> extra = null)
        {
            var services = new ServiceCollection();
            services.AddTransient<IJsonConvert, JsonConvert>();
            services.AddTransient<IImageConvert, ImageConvert>();
            services.AddTransient<IIxvaroImporter, DiscoveryPortal.Ixvaro.Api.IxvaroImporter>();
            services.AddTransient<IIxvaroApi, DiscoveryPortal.Ixvaro.Api.IxvaroApi>();
            services.AddPortalInfrastructure();
            extra?.Invoke(services);
            lock (gate)
            {
                if (!convertersAdded)
                {
                    InfrastuctureJsonConverters.AddInfrastructureConverters(JsonManager.JsonSerializerOptions);
                    JobsJsonConverters.AddJobConverters(JsonManager.JsonSerializerOptions);
                    convertersAdded = true;
                }
            }
            return services.BuildServiceProvider();
        }

        public string MachineStoreText => File.ReadAllText(Paths.MachineStoreFile.FullPath);

        public string UserStoreText => File.ReadAllText(Paths.UserStoreFile.FullPath);

        public void Dispose()
        {
            if (Directory.Exists(Root)) Directory.Delete(Root, true);
        }

        private static void PointPathsAt(string root)
        {
            void Set(string field, object value) =>
                typeof(Paths).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
            Set("jobDataStoreFolder", null);
            Set("machineConfigFile", null);
            Set("machineStoreFile", null);
            Set("machineDataDirectory", DirectoryPath.Create(root, "machine"));
            Set("userStoreFile", DirectoryPath.Create(root, "user").ToFile("DiscoveryPortal.store"));
        }
    }
}
