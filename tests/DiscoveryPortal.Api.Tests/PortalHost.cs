using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web.Http.Controllers;
using DiscoveryPortal.Api.Infrastructure;
using DiscoveryPortal.Common;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Relativity;
using DiscoveryPortal.Domain.Review;
using DiscoveryPortal.Infrastructure;
using DiscoveryPortal.Ixvaro;
using DiscoveryPortal.Jobs;
using DiscoveryPortal.Jobs.IxvaroToRelativity;
using DiscoveryPortal.Jobs.RelativityToIxvaro;
using DiscoveryPortal.DalveVan;
using DiscoveryPortal.LoadFile;
using Microsoft.AspNet.SignalR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Owin.Hosting;
using Newtonsoft.Json.Linq;
using Xunit;

// The stores live under the program's fixed data folders (Paths) and Startup reads the static
// Services.ServiceProvider: the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DiscoveryPortal.Api.Tests
{
    /// <summary>
    /// The portal started as Program.Main starts it, in-process: the default DiscoveryPortal.json
    /// copied into a temporary machine data folder (the first run), the services joined as
    /// Services.ConfigureServices joins them (made here the same way, so the JSON converters are
    /// added once for all hosts), then WebApp.Start&lt;Startup&gt; on a free 127.0.0.1 port.
    /// </summary>
    internal sealed class PortalHost : IDisposable
    {
        /// <summary>
        /// Guards convertersAdded. The converters go into the static
        /// JsonManager.JsonSerializerOptions, which every host in the process shares, so they must
        /// be added only once.
        /// </summary>
        private static readonly object gate = new object();
        private static bool convertersAdded;
        private readonly IDisposable web;
        private readonly CancellationTokenSource stop = new CancellationTokenSource();
        private readonly Thread runner;

        /// <param name="runJobs">Also run the job runner, as Program.Main does after the host starts
        /// (one pass a second instead of the shipped five).</param>
        /// <param name="reviewHost">The review host the machine configuration names, if not the shipped one.</param>
        public PortalHost(bool runJobs = false, string reviewHost = null)
        {
            // Every host gets a new root, so the stores and configuration left by an earlier test
            // are never seen. The "N" format gives 32 hex digits with no dashes.
            Root = Path.Combine(Path.GetTempPath(), "p025-" + Guid.NewGuid().ToString("N"));
            // This must come before anything reads Paths: the copy, the configuration base path
            // and the stores all resolve through it.
            PointPathsAt(Root);

            // First run: Program copies the default configuration from beside the exe.
            Paths.MachineConfigFile.Directory.EnsureExists();
            // DiscoveryPortal.json has to sit beside the Startup assembly in the test output.
            // File.Copy throws if it is missing, and it would throw on an existing target, which
            // cannot happen in a new root.
            var exeFolder = Path.GetDirectoryName(typeof(Startup).Assembly.Location);
            File.Copy(Path.Combine(exeFolder, Paths.MachineConfigFile.FileName), Paths.MachineConfigFile.FullPath);
            // The file is rewritten only when something differs from the shipped configuration. A
            // null reviewHost writes the existing DalveVanUploadURL back unchanged.
            if (runJobs || reviewHost != null)
            {
                var config = JObject.Parse(File.ReadAllText(Paths.MachineConfigFile.FullPath));
                config["TaskIterationWaitSeconds"] = 1;
                config["DalveVanUploadURL"] = reviewHost ?? config["DalveVanUploadURL"];
                File.WriteAllText(Paths.MachineConfigFile.FullPath, config.ToString());
            }

            // Built only after the file is in place, because the JSON source is added as not
            // optional and fails without it.
            Services = Build();
            // Services.ServiceProvider has a private setter (ConfigureServices sets it); the host
            // built here is handed in the same way.
            typeof(DiscoveryPortal.Api.Services).GetProperty(nameof(DiscoveryPortal.Api.Services.ServiceProvider)).SetValue(null, Services);

            // The port is taken from the OS just before the start, so hosts never collide on a
            // fixed port.
            BaseAddress = "http://127.0.0.1:" + FreePort() + "/";
            web = WebApp.Start<Startup>(BaseAddress);
            Http = new HttpClient { BaseAddress = new Uri(BaseAddress), Timeout = TimeSpan.FromSeconds(60) };
            if (runJobs)
            {
                // Start gets the token that Dispose cancels. As a background thread, a runner that
                // has not ended within the join does not keep the test process alive.
                runner = new Thread(() => Get<IJobRunnerProcess>().Start(stop.Token)) { IsBackground = true };
                runner.Start();
            }
        }

        public string Root { get; }

        public string BaseAddress { get; }

        public IServiceProvider Services { get; }

        public HttpClient Http { get; }

        public T Get<T>() => Services.GetRequiredService<T>();

        /// <summary>
        /// Blocks on the call. A string body is sent as it is, any other object is serialized
        /// through JToken, and a null body sends no content. Nothing is asserted here, so tests can
        /// check error answers.
        /// </summary>
        public (HttpStatusCode Status, string Body) Send(HttpMethod method, string path, object body = null)
        {
            using (var request = new HttpRequestMessage(method, path))
            {
                if (body != null)
                    request.Content = new StringContent(body is string s ? s : JToken.FromObject(body).ToString(), Encoding.UTF8, "application/json");
                using (var response = Http.SendAsync(request).GetAwaiter().GetResult())
                    return (response.StatusCode, response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
            }
        }

        public (HttpStatusCode Status, string Body) GetText(string path) => Send(HttpMethod.Get, path);

        public JToken GetJson(string path)
        {
            var (status, body) = GetText(path);
            Assert.True(status == HttpStatusCode.OK, $"GET {path}: {(int)status} {body}");
            return JToken.Parse(body);
        }

        public JToken PostJson(string path, object body, HttpStatusCode expected = HttpStatusCode.OK)
        {
            var (status, text) = Send(HttpMethod.Post, path, body);
            Assert.True(status == expected, $"POST {path}: {(int)status} {text}");
            // An empty answer gives null, because JToken.Parse throws on empty text.
            return string.IsNullOrEmpty(text) ? null : JToken.Parse(text);
        }

        public string WriteFile(string name, string text)
        {
            var path = Path.Combine(Root, "files", name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            System.IO.File.WriteAllText(path, text);
            return path;
        }

        /// <summary>Waits until the runner has taken the job of this upload name and ended it.</summary>
        public JToken WaitForJob(string uploadName)
        {
            // Polls every 250 ms for up to 60 s. Status 0 and 1 count as not yet ended, and any
            // other status returns the job. SingleOrDefault throws if two jobs carry the same
            // upload name.
            for (var until = DateTime.UtcNow.AddSeconds(60); DateTime.UtcNow < until; Thread.Sleep(250))
            {
                var job = GetJson("api/jobs")["jobs"].SingleOrDefault(j => (string)j["sourceUploadName"] == uploadName);
                if (job != null && (int)job["status"] != 0 && (int)job["status"] != 1)
                    return job;
            }
            throw new TimeoutException(uploadName + " was not run");
        }

        /// <summary>
        /// Only for hosts made with runJobs; otherwise runner is null.
        /// </summary>
        public bool RunnerEnds() => runner.Join(TimeSpan.FromSeconds(10));

        /// <summary>
        /// The runner is stopped first and the services are disposed last, so the runner is not
        /// left working against a stopped host or disposed services.
        /// </summary>
        public void Dispose()
        {
            stop.Cancel();
            runner?.Join(TimeSpan.FromSeconds(5));
            Http.Dispose();
            web.Dispose();
            (Services as IDisposable)?.Dispose();
            // Files still held open make the delete throw. The folder is then left in the temp
            // directory rather than failing the test.
            try { if (Directory.Exists(Root)) Directory.Delete(Root, true); } catch (IOException) { }
        }

        private static ServiceProvider Build()
        {
            // As Services.ConfigureServices joins them.
            var serviceCollection = new ServiceCollection();
            // Runs as an installed, non-development portal.
            serviceCollection.AddSingleton(new PortalApplicationConfiguration { DevMode = false });
            // The JSON file is required (false), so a missing file throws here; reloadOnChange is
            // true.
            var configurationBuilder = new ConfigurationBuilder()
                .SetBasePath(Paths.MachineDataDirectory.FullPath)
                .AddJsonFile(Paths.MachineConfigFile.FileName, false, true);
            serviceCollection.AddSingleton<IConfiguration>(configurationBuilder.Build());
            // Every exported, concrete, non-generic type that implements IHttpController or ends
            // in "Controller" is registered, so the controllers are resolved from this provider.
            serviceCollection.AddControllersAsServices(typeof(Startup).Assembly
                .GetExportedTypes()
                .Where(t => !t.IsAbstract && !t.IsGenericTypeDefinition)
                .Where(t => typeof(IHttpController).IsAssignableFrom(t) || t.Name.EndsWith("Controller", StringComparison.OrdinalIgnoreCase)));
            serviceCollection.AddTransient<IxvaroManager>();
            serviceCollection.AddTransient<LoadFileManager>();
            serviceCollection.AddTransient<JobHub>();
            serviceCollection.AddTransient<LogHub>();
            serviceCollection.AddTransient<WranglerHub>();
            serviceCollection.AddSingleton(Newtonsoft.Json.JsonSerializer.Create(new Newtonsoft.Json.JsonSerializerSettings
            {
                ContractResolver = new SignalRContractResolver()
            }));
            serviceCollection.AddTransient<IJobRunnerSettingsReader, ApplicationConfigurationManager>();
            serviceCollection.AddTransient<IReviewConnectionSettingsReader, ApplicationConfigurationManager>();
            serviceCollection.AddTransient<IReviewUploadSettingsReader, ApplicationConfigurationManager>();
            serviceCollection.AddTransient<IIxvaroToRelativityJobSettingsReader, ApplicationConfigurationManager>();
            serviceCollection.AddTransient<IRelativityToIxvaroJobSettingsReader, ApplicationConfigurationManager>();
            serviceCollection.AddTransient<IJsonConvert, JsonConvert>();
            serviceCollection.AddTransient<IImageConvert, ImageConvert>();
            serviceCollection.AddTransient<IIxvaroExporter, DiscoveryPortal.Ixvaro.Api.IxvaroExporter>();
            serviceCollection.AddTransient<IIxvaroImporter, DiscoveryPortal.Ixvaro.Api.IxvaroImporter>();
            serviceCollection.AddTransient<IxvaroToRelativitySettingsManager>();
            serviceCollection.AddTransient<IIxvaroApi, DiscoveryPortal.Ixvaro.Api.IxvaroApi>();
            serviceCollection.AddTransient<IIxvaroJobApi, DiscoveryPortal.Ixvaro.Api.IxvaroApi>();
            serviceCollection.AddPortalInfrastructure();
            serviceCollection.AddJobInfrastructure();

            var serviceProvider = serviceCollection.BuildServiceProvider();
            // GlobalHost is static and each host replaces its resolver and timeout. This is one
            // more reason hosts must not overlap.
            GlobalHost.DependencyResolver = new SignalRDependencyResolver(serviceProvider);
            GlobalHost.Configuration.DisconnectTimeout = TimeSpan.FromSeconds(6);
            // The flag and the lock keep the shared converter lists from being filled twice.
            lock (gate)
            {
                if (!convertersAdded)
                {
                    InfrastuctureJsonConverters.AddInfrastructureConverters(JsonManager.JsonSerializerOptions);
                    JobsJsonConverters.AddJobConverters(JsonManager.JsonSerializerOptions);
                    convertersAdded = true;
                }
            }
            return serviceProvider;
        }

        private static int FreePort()
        {
            // Port 0 lets the OS pick a free loopback port. The listener is stopped so that
            // WebApp.Start can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static void PointPathsAt(string root)
        {
            // Paths keeps its locations in private static fields. These names must match them, or
            // GetField returns null and SetValue throws.
            void Set(string field, object value) =>
                typeof(Paths).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
            // Cleared so that no path from an earlier host's root is kept.
            Set("jobDataStoreFolder", null);
            Set("machineConfigFile", null);
            Set("machineStoreFile", null);
            Set("machineDataDirectory", DirectoryPath.Create(root, "machine"));
            Set("userStoreFile", DirectoryPath.Create(root, "user").ToFile("DiscoveryPortal.store"));
        }
    }
}
