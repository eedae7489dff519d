using System;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Production.Imaging.Common.Enums;
using Production.Imaging.Common.Models;
using Xunit;

namespace Production.Imaging.Common.Tests
{
    public class TargetFileOptionsTests
    {
        [Fact]
        public void SinglePageNumberingSurvivesJson()
        {
            var options = new TargetFileOptions(Path.GetTempPath(), "DOC0042", TargetFileTypes.Tif, TargetFilePagesType.SinglePage);
            var read = JsonConvert.DeserializeObject<TargetFileOptions>(JsonConvert.SerializeObject(options));
            // GetFileName is non-public, and the empty type list picks its parameterless overload.
            var getFileName = typeof(TargetFileOptions).GetMethod("GetFileName", BindingFlags.Instance | BindingFlags.NonPublic, null, Type.EmptyTypes, null);

            // Each call moves the number in the base name on by one, and the counter survives the
            // JSON round trip: DOC0042, then DOC0043.
            Assert.Equal("DOC0042.Tif", Path.GetFileName((string)getFileName.Invoke(read, null)));
            Assert.Equal("DOC0043.Tif", Path.GetFileName((string)getFileName.Invoke(read, null)));
        }
    }
}
