using System;
using Production.Imaging.Common.Results;
using Production.Imaging.Common.Serializers;
using Xunit;

namespace Production.Imaging.Common.Tests
{
    public class ResultStatusTests
    {
        [Fact]
        public void ResultRoundTripsThroughJsonWithoutTheStack()
        {
            // The description comes from the innermost exception, with the trailing parenthesised
            // part dropped: "Bad file (PDF)" becomes "Bad file".
            var status = new ResultStatus(new InvalidOperationException("outer", new Exception("Bad file (PDF)")));

            var read = SerializerBase.Deserialize<ResultStatus>(status.Serialize());

            Assert.Equal(ErrorCodes.Exception, read.Error);
            Assert.Equal("Bad file", read.Description);
            // The stack is left out of the JSON, so it reads back as null.
            Assert.Null(read.ExceptionStack);
        }

        [Fact]
        public void ResultWithProducedFilesReadsBackFromJson()
        {
            // JSON that carries only the Production part is enough to read the produced file list
            // back.
            var read = SerializerBase.Deserialize<ResultStatus>("{\"Production\":{\"FileList\":[\"DOC0001.Tif\",\"DOC0002.Tif\"],\"TotalPages\":2}}");

            Assert.Equal(new[] { "DOC0001.Tif", "DOC0002.Tif" }, read.Production.FileList);
            Assert.Equal(2, read.Production.TotalPages);
        }

        [Fact]
        public void ExceptionMessagesAndStatusChanges()
        {
            var friendly = new ResultStatus(ErrorCodes.Exception);
            friendly.SetException(new Exception("raw text"), "Friendly text");
            Assert.Equal("Friendly text", friendly.Description);
            Assert.Contains("Friendly text", friendly.ExceptionStack);
            // The friendly text replaces the raw message in the stack as well.
            Assert.DoesNotContain("raw text", friendly.ExceptionStack);

            // A null exception gives UnknownError instead of throwing.
            var none = new ResultStatus((Exception)null);
            Assert.Equal(ErrorCodes.UnknownError, none.Error);

            friendly.SetStatus(ErrorCodes.Cancelled, "again");
            // SetStatus clears the stack that SetException left.
            Assert.Equal(string.Empty, friendly.ExceptionStack);
        }
    }
}
