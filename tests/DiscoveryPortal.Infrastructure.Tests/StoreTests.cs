using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using DiscoveryPortal.Common;
using DiscoveryPortal.Domain;
using DiscoveryPortal.Domain.Admin;
using DiscoveryPortal.Domain.Configuration;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Relativity;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace DiscoveryPortal.Infrastructure.Tests
{
    public class StoreTests
    {
        /// <summary>
        /// A record, so the Update lambdas can make a changed copy with "with" instead of changing
        /// the stored value.
        /// </summary>
        public sealed record Counter(int N);

        [Fact]
        public void Machine_user_and_job_settings_are_saved_and_read_back_with_credentials_protected()
        {
            using var portal = new Portal();
            var machine = portal.Get<IMachineSettingsRepository>();
            var user = portal.Get<IUserSettingsRepository>();
            var credentials = portal.Get<ICredentialRepository>();
            var jobId = new JobDefinitionId(Guid.NewGuid());

            machine.Set("hosts", new List<string> { "srv1" });
            machine.Update<List<string>>("hosts", h => h.Concat(new[] { "srv2" }).ToList());
            machine.Set("gone", new Counter(1));
            machine.DeleteKey("gone");
            user.Set("counter", new Counter(1));
            user.Update<Counter>("counter", c => c with { N = c.N + 1 });
            credentials.Store(new RelativityLoginCredentials { Login = "anna", Password = "s3cret-pw", Url = "http://127.0.0.1:9" });
            credentials.StoreJobCredentials(jobId, new RelativityLoginCredentials { Login = "job", Password = "job-pw", Url = "http://127.0.0.1:9" });
            portal.Get<IAdminRepository>().AcceptEula();

            // Read back through a second start of the program on the same folder.
            var again = portal.Build();
            Assert.Equal(new[] { "srv1", "srv2" }, again.GetRequiredService<IMachineSettingsRepository>().Get<List<string>>("hosts"));
            Assert.Null(again.GetRequiredService<IMachineSettingsRepository>().Get<Counter>("gone"));
            // "counter" was set only in the user store. The machine store does not see it.
            Assert.Null(again.GetRequiredService<IMachineSettingsRepository>().Get<Counter>("counter"));
            Assert.Equal(2, again.GetRequiredService<IUserSettingsRepository>().Get<Counter>("counter").N);
            var stored = again.GetRequiredService<ICredentialRepository>();
            Assert.Equal("s3cret-pw", stored.Get<RelativityLoginCredentials>().Password);
            Assert.Equal("job", stored.GetJobCredentials<RelativityLoginCredentials>(jobId).Login);
            // A job with no stored credentials reads as null; it does not throw.
            Assert.Null(stored.GetJobCredentials<RelativityLoginCredentials>(new JobDefinitionId(Guid.NewGuid())));
            Assert.True(again.GetRequiredService<IAdminRepository>().GetEulaState().IsAccepted);

            // The secrets are protected for the user; only the key names are Base64 text.
            Assert.DoesNotContain("s3cret-pw", portal.UserStoreText);
            Assert.DoesNotContain("anna", portal.UserStoreText);
            // Key names are stored as the Base64 of their UTF-8 text, which is an encoding, not
            // protection, so they can be searched for.
            Assert.Contains(B64("secureAppSettings"), portal.UserStoreText);
            Assert.Contains(B64("RelativityLogin"), portal.UserStoreText);
            // Job credentials go into their own "{jobId}.job" file under JobDataStoreFolder, not
            // into the user store.
            Assert.DoesNotContain("job-pw", File.ReadAllText(Paths.JobDataStoreFolder.ToFile($"{jobId}.job").FullPath));
            Assert.DoesNotContain("srv2", portal.UserStoreText);
            Assert.Contains("srv2", portal.MachineStoreText);
        }

        [Fact]
        public void Secure_values_that_cannot_be_unprotected_read_as_missing()
        {
            using var portal = new Portal();
            portal.Get<ICredentialRepository>().Store(new RelativityLoginCredentials { Login = "anna", Password = "pw", Url = "u" });
            var text = portal.UserStoreText;
            // 10 is the length of "value": " (quote, five letters, quote, colon, space, quote), so
            // start is the first character of the value after the RelativityLogin key. This relies
            // on the store being written with that spacing.
            var start = text.IndexOf("\"value\": \"", text.IndexOf(B64("RelativityLogin"))) + 10;
            // Protected by someone else: same length, other bytes.
            File.WriteAllText(Paths.UserStoreFile.FullPath, text.Substring(0, start) + Convert.ToBase64String(new byte[64]) + text.Substring(text.IndexOf('"', start)));

            // A value that cannot be unprotected reads as null instead of throwing.
            Assert.Null(portal.Build().GetRequiredService<ICredentialRepository>().Get<RelativityLoginCredentials>());
        }

        [Fact]
        public void User_store_migration_moves_old_secure_entries_to_records_once()
        {
            using var portal0 = new Portal();
            // A store written by an older version: the credentials as a cipher/entropy entry under
            // the plain key.
            var entropy = new byte[] { 1, 2, 3 };
            // DPAPI with CurrentUser scope. The bytes 1, 2, 3 are written below as their Base64,
            // AQID, and unprotecting needs the same entropy.
            var cipher = ProtectedData.Protect(Encoding.UTF8.GetBytes("{\"login\":\"old\",\"password\":\"old-pw\",\"url\":\"u\"}"), entropy, DataProtectionScope.CurrentUser);
            Paths.UserStoreFile.Directory.EnsureExists();
            File.WriteAllText(Paths.UserStoreFile.FullPath,
                "{ \"secureAppSettings\": { \"RelativityLogin\": { \"cipher\": \"" + Convert.ToBase64String(cipher) + "\", \"entropy\": \"AQID\" } } }");

            // The migration runs when a new start reads the store.
            var portal = portal0.Build();
            Assert.Equal("old-pw", portal.GetRequiredService<ICredentialRepository>().Get<RelativityLoginCredentials>().Password);
            var text = portal0.UserStoreText;
            Assert.DoesNotContain("\"RelativityLogin\"", text);
            Assert.DoesNotContain("cipher", text);
            Assert.Contains(B64("RelativityLogin"), text);
            Assert.Contains("migrateToRecords", text);

            // Run once: a later start leaves the store as it is.
            portal0.Build().GetRequiredService<ICredentialRepository>().Get<RelativityLoginCredentials>();
            // The file is compared whole, so any rewrite on the later start fails here, even one
            // that only reformats.
            Assert.Equal(text, portal0.UserStoreText);
        }

        [Fact]
        public void The_machine_store_lock_keeps_updates_from_two_users_apart()
        {
            using var portal = new Portal();
            portal.Get<IMachineSettingsRepository>().Set("counter", new Counter(0));
            // Two providers stand for two processes. They share only the file, so only the store's
            // lock keeps each read-modify-write from overwriting the other.
            var first = portal.Build().GetRequiredService<IMachineSettingsRepository>();
            var second = portal.Build().GetRequiredService<IMachineSettingsRepository>();

            Parallel.Invoke(
                () => { for (var i = 0; i < 40; i++) first.Update<Counter>("counter", c => c with { N = c.N + 1 }); },
                () => { for (var i = 0; i < 40; i++) second.Update<Counter>("counter", c => c with { N = c.N + 1 }); });

            // 2 × 40 = 80. A lost update shows as a smaller count.
            Assert.Equal(80, portal.Get<IMachineSettingsRepository>().Get<Counter>("counter").N);
        }

        /// <summary>
        /// The same form the stores use for key names.
        /// </summary>
        private static string B64(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
    }
}
