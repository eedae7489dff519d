using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using DiscoveryPortal.Common;
using Xunit;

namespace DiscoveryPortal.Common.Tests
{
    public sealed record TemplateKey : ValueRecord<Guid>
    {
        public TemplateKey(Guid value) : base(value) { }
    }

    public sealed record PageCount : ValueRecord<int>
    {
        public PageCount(int value) : base(value) { }
    }

    public sealed record GroupName : ValueRecord<string>
    {
        public GroupName(string value) : base(value) { }
    }

    public sealed class WorkspaceKey : IdentityValueObject<int>
    {
        public WorkspaceKey(int value) : base(value) { }
    }

    public sealed class JobKey : IdentityValueObject<Guid>
    {
        public JobKey(Guid value) : base(value) { }
    }

    public sealed class StoredSettings
    {
        public TemplateKey Template { get; set; }
        public PageCount Pages { get; set; }
        public GroupName Group { get; set; }
        public WorkspaceKey Workspace { get; set; }
        public JobKey Job { get; set; }
        public FilePath Output { get; set; }
        public DirectoryPath Root { get; set; }
        public string PlainText { get; set; }
    }

    public class JsonTests
    {
        /// <summary>
        /// A static constructor runs once, before the first test in the class. System.Text.Json
        /// options cannot be changed once they have been used to serialize, so the converters must
        /// be added before any call.
        /// </summary>
        static JsonTests()
        {
            // As the program does at start-up: the converters go into the shared options once.
            var options = JsonManager.JsonSerializerOptions;
            options.Converters.Add(ValueRecordConverter.GuidConverter<TemplateKey>());
            options.Converters.Add(ValueRecordConverter.IntConverter<PageCount>());
            options.Converters.Add(ValueRecordConverter.StringConverter<GroupName>());
            options.Converters.Add(new IntConverter<WorkspaceKey>());
            options.Converters.Add(new GuidConverter<JobKey>());
            options.Converters.Add(new FilePathConverter());
            options.Converters.Add(new DirectoryPathConverter());
        }

        [Fact]
        public async Task JsonConvert_round_trips_value_records_and_paths()
        {
            IJsonConvert json = new JsonConvert();
            var template = Guid.NewGuid();
            var job = Guid.NewGuid();
            var settings = new StoredSettings
            {
                Template = new TemplateKey(template),
                Pages = new PageCount(12),
                Group = new GroupName("<DEFAULT>"),
                Workspace = new WorkspaceKey(1017),
                Job = new JobKey(job),
                Output = new FilePath("/data/out/export.json"),
                Root = new DirectoryPath("/data/out"),
                PlainText = "x"
            };

            string text = json.Serialize(settings);
            // The space after each colon and the lower-case names show that the shared options
            // write indented, camel-cased JSON.
            Assert.Contains($"\"template\": \"{template}\"", text);
            Assert.Contains("\"pages\": 12", text);
            Assert.Contains("\"group\": \"\\u003CDEFAULT\\u003E\"", text);
            Assert.Contains("\"workspace\": 1017", text);
            Assert.Contains("\"output\": \"/data/out/export.json\"", text);

            var back = json.Deserialize<StoredSettings>(text);
            Assert.Equal(settings.Template, back.Template);
            Assert.Equal(settings.Pages, back.Pages);
            Assert.Equal(settings.Group, back.Group);
            Assert.True(settings.Workspace == back.Workspace);
            Assert.Equal(settings.Job, back.Job);
            // The key's ToString must give the wrapped Guid's text.
            Assert.Equal(job.ToString(), back.Job.ToString());
            Assert.Equal("/data/out/export.json", back.Output.OriginalPath);
            Assert.Equal("/data/out", back.Root.OriginalPath);

            // Property names are matched without regard to case, and the stream form reads the same.
            var stream = new MemoryStream(Encoding.UTF8.GetBytes("{ \"PAGES\": 3, \"plainText\": \"y\", }"));
            // The input also ends with a trailing comma, so the shared options must allow one;
            // otherwise this read throws.
            var fromStream = await json.DeserializeAsync<StoredSettings>(stream, typeof(StoredSettings));
            Assert.Equal(new PageCount(3), fromStream.Pages);
            Assert.Equal("y", fromStream.PlainText);

            var written = new MemoryStream();
            await json.SerializeAsync(written, new PageCount(5));
            // A lone value record is written as its bare number, with no wrapping object.
            Assert.Equal("5", Encoding.UTF8.GetString(written.ToArray()));
        }
    }
}
