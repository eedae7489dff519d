using System;
using DiscoveryPortal.Common;
using DiscoveryPortal.DalveVan.Project;
using DiscoveryPortal.Domain.Native;
using DiscoveryPortal.Domain.Review;
using DiscoveryPortal.Jobs.Relativity.Destination;
using DiscoveryPortal.Jobs.Review.Configuration;
using Xunit;

namespace DiscoveryPortal.Jobs.Tests
{
    public class JsonTests
    {
        [Fact]
        public void Job_records_round_trip_and_identifiers_are_written_as_plain_values()
        {
            // Must run before the options are used: the identifier assertions below rely on the
            // converters it adds to the shared options.
            ProgramJson.Ensure();
            var options = JsonManager.JsonSerializerOptions;

            var review = new ReviewDocumentIdentifier(Guid.Parse("6f9619ff-8b86-d011-b42d-00c04fc964ff"));
            // The identifier is written as a bare JSON string, not as an object, and reads back
            // from that same form into an equal value.
            Assert.Equal("\"6f9619ff-8b86-d011-b42d-00c04fc964ff\"", System.Text.Json.JsonSerializer.Serialize(review, options));
            Assert.Equal(review, System.Text.Json.JsonSerializer.Deserialize<ReviewDocumentIdentifier>("\"6f9619ff-8b86-d011-b42d-00c04fc964ff\"", options));

            var target = new RelativityTargetDocumentIdentifier("DOC-0001");
            Assert.Equal("\"DOC-0001\"", System.Text.Json.JsonSerializer.Serialize(target, options));
            Assert.Equal(target, System.Text.Json.JsonSerializer.Deserialize<RelativityTargetDocumentIdentifier>("\"DOC-0001\"", options));

            var config = new SimpleConcordanceToReviewConfiguration
            {
                Project = new Project { Id = new ProjectId(42), Name = "Case A" },
                UploadName = "volume 1",
                UploadType = ReviewUploadType.LoadReady,
                NativeGroups = new[] { new DirectoryGroup("VOL001", new[] { new NativeDirectory("/data/VOL001") }) },
            };
            // A full round trip through the same options; the checks below cover the nested
            // Project, the enum and the directory list.
            var back = System.Text.Json.JsonSerializer.Deserialize<SimpleConcordanceToReviewConfiguration>(System.Text.Json.JsonSerializer.Serialize(config, options), options);
            Assert.Equal("volume 1", back.UploadName);
            Assert.Equal(42, (int)back.Project.Id);
            Assert.Equal(ReviewUploadType.LoadReady, back.UploadType);
            // Two Single calls: exactly one group holding exactly one directory survived the trip.
            Assert.Equal("/data/VOL001", (string)Assert.Single(Assert.Single(back.NativeGroups).Directories));
        }
    }
}
