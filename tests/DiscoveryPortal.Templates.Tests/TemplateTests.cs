using System;
using System.IO;
using System.Linq;
using DiscoveryPortal.Common;
using DiscoveryPortal.Domain;
using DiscoveryPortal.Domain.Fields;
using DiscoveryPortal.Domain.Relativity;
using DiscoveryPortal.Ixvaro;
using DiscoveryPortal.Ixvaro.Fields;
using DiscoveryPortal.Jobs.IxvaroToRelativity;
using DiscoveryPortal.Jobs.IxvaroToRelativityOne;
using DiscoveryPortal.Templates.IxvaroToRelativity;
using RelativityPlatform;
using DiscoveryPortal.Infrastructure.Tests;
using Xunit;

namespace DiscoveryPortal.Templates.Tests
{
    /// <summary>
    /// 059's template manager as the portal resolves it: templates in the machine store (032),
    /// review-platform fields from the platform stand-in on 127.0.0.1 through the stored login,
    /// IXVARO fields from the case's custom fields (a case with no install behind it has no
    /// built-in fields, so no SQL is reached).
    /// </summary>
    public sealed class TemplateTests : IDisposable
    {
        private readonly PlatformServer server;
        private readonly Portal portal = new();

        public TemplateTests()
        {
            var data = new PlatformData();
            data.Users.Add(new PlatformUser { Name = "anna", Password = "pw", ArtifactID = 9 });
            data.OAuthClients.Add(new OAuthClient { ClientId = "portal", ClientSecret = "s3cret" });
            var first = new PlatformWorkspace { ArtifactID = 1001, Name = "Matter A", RootFolderID = 1002 };
            first.Fields.Add(new PlatformField { ArtifactID = 1003, Name = "Control Number", Category = 2 });
            first.Fields.Add(new PlatformField { ArtifactID = 1004, Name = "Custodian" });
            first.Fields.Add(new PlatformField { ArtifactID = 1005, Name = "Date Sent" });
            // The second workspace uses different names on purpose. Custodians is close enough to
            // match Custodian, while Doc Number and Sent On fall short of their counterparts in
            // the import test.
            var second = new PlatformWorkspace { ArtifactID = 2001, Name = "Matter B", RootFolderID = 2002 };
            second.Fields.Add(new PlatformField { ArtifactID = 2003, Name = "Doc Number", Category = 2 });
            second.Fields.Add(new PlatformField { ArtifactID = 2004, Name = "Custodians" });
            second.Fields.Add(new PlatformField { ArtifactID = 2005, Name = "Sent On" });
            data.Workspaces.Add(first);
            data.Workspaces.Add(second);
            server = new PlatformServer(data);
            server.Start();
            portal.Get<ICredentialRepository>().Store(new RelativityLoginCredentials { Login = "anna", Password = "pw", Url = server.BaseAddress });
        }

        public void Dispose()
        {
            server.Dispose();
            portal.Dispose();
        }

        [Fact]
        public void Templates_are_created_read_listed_updated_deleted_and_remembered_per_workspace()
        {
            var manager = portal.Get<IxvaroToRelativityConfigurationSettingsTemplateManager>();
            var caseId = new IxvaroCaseId(Guid.NewGuid());
            // The mappings are built against workspace 1001's fields. Each name must occur exactly
            // once there, because Single throws otherwise.
            var mappings = Mappings(caseId, 1001);

            var created = manager.Create("Standard", 1001, caseId, mappings, new IxvaroRelativityConfiguration { IncludeRecordTag = "Produce" });
            var read = manager.Get(created.Id);
            Assert.Equal("Standard", read.Name);
            Assert.Equal("Produce", read.IxvaroToRelativityConfiguration.IncludeRecordTag);
            Assert.Equal(new[] { "DocID>Control Number", "Custodian>Custodian", "DateSent>Date Sent" }, Pairs(read));
            // Control Number is the only field in workspace 1001 given a Category, and it is the
            // first target.
            Assert.True(read.FieldMappings.First().Target.IsIdentifier);

            manager.Update(read with { Name = "Renamed" });
            Assert.Equal("Renamed", manager.Get(created.Id).Name);
            // Update must advance LastMod. If the timestamp stayed equal, this assertion would
            // fail.
            Assert.True(manager.Get(created.Id).LastMod > read.LastMod);

            // Last used: one per workspace and case, updated in place.
            Assert.Null(manager.GetLastUsedForWorkspace(1001, caseId));
            manager.SaveLastUsedTemplate(1001, caseId, mappings, new IxvaroRelativityConfiguration());
            // The second save replaces the first, so both the tag and the mapping count must come
            // from this call.
            manager.SaveLastUsedTemplate(1001, caseId, mappings.Take(2).ToList(), new IxvaroRelativityConfiguration { IncludeRecordTag = "Last" });
            var lastUsed = manager.GetLastUsedForWorkspace(1001, caseId);
            Assert.Equal("Last", lastUsed.IxvaroToRelativityConfiguration.IncludeRecordTag);
            Assert.Equal(2, lastUsed.FieldMappings.Count);
            Assert.Null(manager.GetLastUsedForWorkspace(2001, caseId));
            // There are two records: the renamed template and a single last-used entry. This shows
            // both saves wrote to the same record.
            Assert.Equal(2, manager.GetAll().Count);

            manager.Delete(manager.Get(created.Id));
            // Deleting the named template leaves only the last-used record, which keeps its fixed
            // name.
            Assert.Equal(new[] { "Last Used in Workspace" }, manager.GetAll().Select(t => t.Name));
        }

        [Fact]
        public void A_template_file_carries_its_custom_fields_into_another_case_and_workspace_matched_by_name()
        {
            var manager = portal.Get<IxvaroToRelativityConfigurationSettingsTemplateManager>();
            var caseId = new IxvaroCaseId(Guid.NewGuid());
            var template = manager.Create("Standard", 1001, caseId, Mappings(caseId, 1001), new IxvaroRelativityConfiguration());
            var file = new FilePath(Path.Combine(portal.Root, "standard.json"));

            manager.WriteToFile(file, template);
            // The file holds the case's custom field definitions, so another case can recreate
            // them on import.
            Assert.Contains("\"ixvaroCustomFields\"", file.ReadAllText());

            // Same workspace and case: read back as written.
            Assert.Equal(Pairs(manager.Get(template.Id)), Pairs(manager.ReadFromFile(1001, caseId, file.FullPath)));

            // Another case (one field already there under another id) and another workspace: the
            // file's custom fields are made in the case, the identity fields are joined, and the
            // rest are matched by name similarity (0.85 or better) or left unmatched.
            var otherCase = new IxvaroCaseId(Guid.NewGuid());
            // Custodian already exists in the other case, so the import must reuse this id rather
            // than add a second Custodian.
            var existing = portal.Get<IIxvaroRepository>().CreateCustomField(otherCase, Custom("Custodian"));
            var imported = manager.ReadFromFile(2001, otherCase, file.FullPath);
            // Three mappings come back as four pairs, with the identity pair first. Targets below
            // the similarity threshold come back empty, as with Date Sent against Sent On.
            Assert.Equal(new[] { "DocID>Doc Number", "DocID>", "Custodian>Custodians", "DateSent>" }, Pairs(imported));
            var fields = portal.Get<IIxvaroRepository>().GetFields(otherCase);
            // Each field appears once, in name order. DocID and DateSent were created from the
            // file.
            Assert.Equal(new[] { "Custodian", "DateSent", "DocID" }, fields.Select(f => f.Name));
            // Index 2 is the Custodian pair in the order asserted above.
            Assert.Equal(existing.Id, imported.FieldMappings.ElementAt(2).Source.Id);
            Assert.All(imported.FieldMappings, m => Assert.Contains(fields, f => f.Id == m.Source.Id));

            // Text that is not a template comes back as null.
            Assert.Null(manager.ReadFromText(1001, caseId, "{ \"name\": \"not a template\" }"));
            // Both JSON of another shape and text that is not JSON give null rather than an
            // exception.
            Assert.Null(manager.ReadFromText(1001, caseId, "not json"));
        }

        [Fact]
        public void Cloud_platform_templates_are_kept_and_remembered_per_workspace_with_its_fields()
        {
            StoreCloudCredentials();
            var manager = portal.Get<IxvaroToRelativityOneConfigurationSettingsTemplateManager>();
            var caseId = new IxvaroCaseId(Guid.NewGuid());
            var mappings = Mappings(caseId, 1001);

            var created = manager.Create("Cloud", 1001, caseId, mappings, new IxvaroRelativityOneConfiguration());
            manager.Update(manager.Get(created.Id) with { Name = "Cloud 2" });
            Assert.Equal(new[] { "DocID>Control Number", "Custodian>Custodian", "DateSent>Date Sent" }, manager.Get(created.Id).FieldMappings.Select(m => m.Source.Name + ">" + m.Target.Name));
            Assert.Equal("Cloud 2", manager.Get(created.Id).Name);
            manager.SaveLastUsedTemplate(1001, caseId, mappings.Take(1).ToList(), new IxvaroRelativityOneConfiguration());
            Assert.Single(manager.GetLastUsedForWorkspace(1001, caseId).FieldMappings);
            Assert.Null(manager.GetLastUsedForWorkspace(2001, caseId));
            manager.Delete(manager.Get(created.Id));
            Assert.Equal(new[] { "Last Used in Workspace" }, manager.GetAll().Select(t => t.Name));
        }

        [Fact]
        public void Mappings_left_without_a_target_are_saved_and_dropped_when_read_back()
        {
            StoreCloudCredentials();
            var manager = portal.Get<IxvaroToRelativityConfigurationSettingsTemplateManager>();
            var cloud = portal.Get<IxvaroToRelativityOneConfigurationSettingsTemplateManager>();
            var caseId = new IxvaroCaseId(Guid.NewGuid());
            var mappings = Mappings(caseId, 1001);
            // This is a copy made with `with`, so only the list entry changes. The Custodian
            // mapping is left without a target.
            mappings[1] = mappings[1] with { Target = null };

            var created = manager.Create("Partly matched", 1001, caseId, mappings, new IxvaroRelativityConfiguration());
            // The unmatched mapping is accepted on create but is missing when read back. The cloud
            // manager behaves the same way.
            Assert.Equal(new[] { "DocID>Control Number", "DateSent>Date Sent" }, Pairs(manager.Get(created.Id)));
            var cloudCreated = cloud.Create("Partly matched", 1001, caseId, mappings, new IxvaroRelativityOneConfiguration());
            Assert.Equal(new[] { "DocID>Control Number", "DateSent>Date Sent" }, cloud.Get(cloudCreated.Id).FieldMappings.Select(m => m.Source.Name + ">" + m.Target.Name));
        }

        private void StoreCloudCredentials() => portal.Get<ICredentialRepository>().Store(new DiscoveryPortal.Domain.RelativityOne.RelativityOneConfiguration
        {
            Credentials = new RelativityLoginCredentials { Login = "anna", Password = "pw", Url = server.BaseAddress },
            ClientId = "portal", ClientSecret = "s3cret", StagingURL = "staging"
        });

        private System.Collections.Generic.List<IxvaroToRelativityFieldMapping> Mappings(IxvaroCaseId caseId, int workspace)
        {
            var ixvaro = portal.Get<IIxvaroRepository>();
            var targets = portal.Get<IRelativityRepository>().GetFields(workspace);
            return new[] { ("DocID", "Control Number"), ("Custodian", "Custodian"), ("DateSent", "Date Sent") }
                .Select(p => new IxvaroToRelativityFieldMapping
                {
                    Source = ixvaro.CreateCustomField(caseId, Custom(p.Item1)),
                    Target = targets.Single(t => t.Name == p.Item2)
                }).ToList();
        }

        private static IxvaroCustomField Custom(string name) => new IxvaroCustomField { Name = name, Type = FieldType.CustomFieldLookup, Fields = new IxvaroFieldId[0] };

        /// <summary>
        /// Null-conditionals render an unmatched side as an empty name ("DateSent&gt;") instead of
        /// throwing.
        /// </summary>
        private static string[] Pairs(IxvaroToRelativityConfigurationSettingsTemplate template)
            => template.FieldMappings.Select(m => m.Source?.Name + ">" + m.Target?.Name).ToArray();
    }
}
