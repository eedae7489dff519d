using System;
using Xunit;

namespace Data.Wrangler.API.Tests
{
    public class ReportWranglerTests
    {
        /// <summary>
        /// The report wrangler sets the Aspose.Pdf licence from its embedded resource on
        /// construction; no licence ships, so no report is reached.
        /// </summary>
        [Fact]
        public void Report_wrangler_stops_at_the_licence()
        {
            var refused = Assert.Throws<InvalidOperationException>(() => new ReportWrangler());
            Assert.Equal("The license is not accepted: no licence can be verified here.", refused.Message);
        }
    }
}
