using System;
using DiscoveryPortal.Common;
using Xunit;

namespace DiscoveryPortal.Common.Tests
{
    public class ImageConvertTests
    {
        /// <summary>
        /// The converter sets the Aspose.Imaging licence from its embedded resource on construction;
        /// no licence ships (the stream is null), so no TIFF is converted.
        /// </summary>
        [Fact]
        public void ImageConvert_stops_at_the_licence()
        {
            var refused = Assert.Throws<InvalidOperationException>(() => new ImageConvert());
            Assert.Equal("The license is not accepted: no licence can be verified here.", refused.Message);
        }
    }
}
