using System;
using System.Runtime.InteropServices;
using com.fenrotia.licgen.parser;
using com.fenrotia.utility;
using Xunit;

namespace comfenrotia.Tests
{
    public class LicgenTests
    {
        [Fact]
        public void Parse_IsRefusedByTheNativeStandIn_WithTheWrappersMessageAndStatus()
        {
            // Parse calls the native library, which refuses it. The wrapper raises LicgenException
            // naming the native call and carrying its status.
            var ex = Assert.Throws<LicgenException>(() => new LicgenContext().parse("*1ABCDEF"));

            Assert.Equal("fenrotia_licgen_parse failed", ex.getMessage());
            Assert.Equal(LicensingConstants.StatusCodes.FENROTIA_LICGEN_FAIL, (LicensingConstants.StatusCodes)ex.getStatusCode());
        }

        [Fact]
        public void Utf8Marshal_RoundTripsText_AndKeepsNullAndEmptyApart()
        {
            // The buffer is unmanaged memory that the caller must free with FreeHGlobal, hence the
            // finally blocks.
            var buffer = CustomUTF8Marshal.stringToByteBuffer("licence é");
            try
            {
                // "é" is two UTF-8 bytes, so the buffer holds 10 bytes and the terminator.
                Assert.Equal(0, Marshal.ReadByte(buffer, 10));
                Assert.Equal("licence é", CustomUTF8Marshal.byteBufferToString(buffer));
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }

            // Null maps to IntPtr.Zero and back to null, while an empty string gets a real buffer
            // that reads back as empty.
            Assert.Equal(IntPtr.Zero, CustomUTF8Marshal.stringToByteBuffer(null));
            Assert.Null(CustomUTF8Marshal.byteBufferToString(IntPtr.Zero));
            var empty = CustomUTF8Marshal.stringToByteBuffer(string.Empty);
            try
            {
                Assert.Equal(string.Empty, CustomUTF8Marshal.byteBufferToString(empty));
            }
            finally
            {
                Marshal.FreeHGlobal(empty);
            }
        }
    }
}
