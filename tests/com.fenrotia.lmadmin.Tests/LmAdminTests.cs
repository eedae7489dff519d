using com.fenrotia.lmadmin;
using Xunit;

namespace comfenrotialmadmin.Tests
{
    public class LmAdminTests
    {
        [Fact]
        public void AdminContext_ToALicenseServer_IsRefused_WithTheWrappersMessage()
        {
            // No licence server answers here, so context creation fails with NO_SERVER_RUNNING,
            // whose numeric value is 410003.
            var ex = Assert.Throws<LmAdminException>(() => new LmAdminContext("127.0.0.1", 5093));

            Assert.Equal("fenrotia_lmadmin_context_new failed", ex.getMessage());
            Assert.Equal(LmAdminConstants.fenrotia_lmadmin_status_codes.FENROTIA_LMADMIN_NO_SERVER_RUNNING,
                (LmAdminConstants.fenrotia_lmadmin_status_codes)ex.getStatusCode());
            Assert.Equal(410003, ex.getStatusCode());
        }

        [Fact]
        public void Configure_AndAttributes_AreRefused_CleanupIsQuiet()
        {
            Assert.Equal("fenrotia_lmadmin_attr_new failed", Assert.Throws<LmAdminException>(() => new LmAdminAttribute()).getMessage());
            Assert.Equal("fenrotia_lmadmin_configure failed", Assert.Throws<LmAdminException>(() => LmAdminAPI.configure(null)).getMessage());
            // cleanup must not throw, even after configure has failed.
            LmAdminAPI.cleanup();
            // The query constant must match this XML text exactly.
            Assert.Equal("<lmadminQuery query=\"libraryInfo\" version=\"1.0\"/>", LmAdminConstants.FENROTIA_QUERY_LMADMIN_LIBRARY_INFO_LATEST);
        }
    }
}
