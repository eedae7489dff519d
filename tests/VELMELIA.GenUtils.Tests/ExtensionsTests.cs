using System;
using System.IO;
using System.Threading.Tasks;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Util;
using VELMELIA.GenUtils.Windows;
using Xunit;

namespace GenUtils.Tests
{
    public class ExtensionsTests
    {
        [Fact]
        public void StringAndFileNameHelpersGiveTheValuesCallersExpect()
        {
            Assert.Equal("a", "<a>".TrimBrackets());
            Assert.Equal("'x'", "x".WrapString("'"));
            Assert.Equal(0, "abc".ToIntOrDefault());
            // Spaces around the number are trimmed before parsing. Text that is not a number gives
            // 0.
            Assert.Equal(12, " 12 ".ToIntOrDefault());
            Assert.True("Case_1".IsStandardASCII());
            Assert.False("Cäse".IsStandardASCII());
            // Hex digits are accepted in either case: "0a" is 10 and "FF" is 255.
            Assert.Equal(new byte[] { 0x0A, 0xFF }, "0aFF".HexStringToBytes());
            Assert.Equal("aGk=", "hi".Base64Encode());

            Assert.Equal(".txt", @"C:\dir\file.txt".GetFileExtensionSafe());
            Assert.Equal("file.txt", @"C:\dir\file.txt".GetFileNameSafe());
            Assert.Equal(@"C:\dir\file", @"C:\dir\file.txt".StripExtension());
            // Each character that is invalid in a Windows file name is replaced by the given text.
            Assert.Equal("a_b_c", "a:b?c".ToSafeWindowsFileName("_"));
            Assert.True(@"sub\file.txt".IsRelativePath());
            // A UNC path counts as rooted, not relative.
            Assert.False(@"\\server\share\f".IsRelativePath());
            Assert.True(@"\\server\share\f".IsNetworkPath());
            Assert.Equal(@"\\server\share\f", @"\\server\share\f".ToUNCPath());

            // The HResult is passed directly. The unchecked cast keeps its bit pattern as a
            // negative int.
            var ioFull = new IOException("full", unchecked((int)0x80070070));
            Assert.True(ioFull.IsDiskFullException());
            // A null exception gives false and does not throw.
            Assert.False(((Exception)null).IsDiskFullException());

            // GetTempFileName creates an empty file, which the bytes then overwrite.
            var file = Path.GetTempFileName();
            File.WriteAllBytes(file, new byte[] { 1, 2, 3 });
            using (var s = file.OpenRead()) Assert.Equal(3, s.Length);
            // With a byte array, the stream covers those bytes and not the file's content: length
            // 1, not 3.
            using (var s = file.OpenRead(new byte[] { 9 })) Assert.Equal(1, s.Length);
            Assert.True(file.TryDelete());
            Assert.False(FileExtensions.Exists(file));
        }

        [Fact]
        public void RunSyncReturnsTheResultAndRethrowsTheTasksOwnException()
        {
            Assert.Equal(4, Task.Run(() => 2 + 2).RunSync());
            // The task's own exception type comes out, not an AggregateException.
            Assert.Throws<InvalidOperationException>(() => Task.Run(() => throw new InvalidOperationException()).RunSync());
        }

        [Fact]
        public void OptionSetParsesValuesAndSwitches()
        {
            string port = "9667";
            bool dev = false;
            // "p|port=" takes a value. "d|dev-mode" is a switch with no value.
            var options = new OptionSet { { "p|port=", p => port = p }, { "d|dev-mode", p => dev = true } };
            // "--port=8080" uses the long name and "-d" uses the short one.
            options.Parse(new[] { "--port=8080", "-d" });
            Assert.Equal("8080", port);
            Assert.True(dev);
        }
    }
}
