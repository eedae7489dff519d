using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using valmeNix.Client.Uploader;
using Xunit;

namespace valmeNix.Tests
{
    public class ModelsTests
    {
        [Fact]
        public void Upload_data_round_trips_through_json_and_summarises_itself()
        {
            var data = new clsClientUploaderData();
            data.manifest.userName = "jdoe";
            data.manifest.projectType = clsClientUploaderProjectType.EXISTING_PROJECT;
            data.manifest.uploadType = clsClientUploaderUploadType.EXPORT;
            data.manifest.projectName = "Case A";
            data.manifest.uploadName = "batch 1";
            data.manifest.SourceApplication = "Native files";
            data.manifest.AdditionalProperties.Add("esia_upload", "true");
            // Byte counts 1536 and 512 add up to the containerByteCount of 2048 checked below.
            data.manifest.uploadContainers.Add(new clsUploadContainer(@"C:\staging\00000001.zip", 1536));
            data.manifest.uploadContainers.Add(new clsUploadContainer(@"C:\staging\00000002.zip", 512));
            data.receipt.AdditionalProperties["ftp-username"] = "ftpuser";
            data.receipt.uploadPath = "/123/";

            string json = JsonConvert.SerializeObject(data);
            var o = JObject.Parse(json);
            // Enums go out as their numbers, byte counts and containers as written.
            Assert.Equal(2, (int)o["manifest"]["projectType"]);
            Assert.Equal(4, (int)o["manifest"]["uploadType"]);
            Assert.Equal(2048d, (double)o["manifest"]["containerByteCount"]);
            Assert.Equal("true", (string)o["manifest"]["AdditionalProperties"]["esia_upload"]);

            var back = JsonConvert.DeserializeObject<clsClientUploaderData>(json);
            Assert.Equal("jdoe", back.manifest.userName);
            Assert.Equal(clsClientUploaderUploadType.EXPORT, back.manifest.uploadType);
            // The get-only dictionary is filled, not replaced.
            Assert.Equal("true", back.manifest.AdditionalProperties["esia_upload"]);
            Assert.Equal(2, back.manifest.uploadContainers.Count);
            Assert.Equal(1536d, back.manifest.uploadContainers[0].byteCount);
            Assert.Equal("ftpuser", back.receipt.AdditionalProperties["ftp-username"]);
            // uniqueKey is never assigned here, so this checks that the receipt's own value
            // survives the round trip.
            Assert.Equal(data.receipt.uniqueKey, back.receipt.uniqueKey);

            // ToString writes enum names, not the numbers used in the JSON.
            string summary = back.manifest.ToString();
            Assert.Contains("upload type: EXPORT", summary);
            Assert.Contains("project type: EXISTING_PROJECT", summary);
            Assert.Contains("Source Application: Native files", summary);

            // A manifest whose project type was never chosen is still summarised.
            Assert.Contains("project type: UNDEFINED", new clsClientUploaderManifest().ToString());
        }
    }
}
