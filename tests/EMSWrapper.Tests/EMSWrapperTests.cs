using System;
using System.Configuration;
using System.Data;
using System.Net;
using System.Xml;
using EMSServer;
using Xunit;

namespace EMSWrapper.Tests
{
    public class EMSWrapperTests : IDisposable
    {
        /// <summary>
        /// File names are appended to this value directly, so it must end with a path separator.
        /// </summary>
        private readonly string httpPath = ConfigurationManager.AppSettings["httpPath"];
        private readonly RefusingEmsServer server;

        public EMSWrapperTests()
        {
            server = new RefusingEmsServer(httpPath);
        }

        public void Dispose() => server.Dispose();

        [Fact]
        public void LoginIsRefusedAndTheRefusalComesBackAsAnErrorToken()
        {
            // A refused login comes back as an error token, whereas the calls in the next test
            // throw.
            EMSToken token = new EMSWrapper<XmlDocument>().verifyLogin("admin", "secret");

            Assert.True(token.isError);
            Assert.Null(token.SessionId);
            Assert.Equal(RefusingEmsServer.ErrorDescription, token.ErrorMessage);
            Assert.Equal("POST /ems/verifyLogin.xml", server.LastRequest);
        }

        [Fact]
        public void RefusedCallsThrowTheServiceCodeForXmlDataSetAndRestReplies()
        {
            var xml = Assert.Throws<EMSException>(() => new EMSWrapper<XmlDocument>().loginByProductKey(new EMSToken(), "PK-1"));
            Assert.Equal(RefusingEmsServer.ErrorCode, xml.errorCode);
            Assert.Equal(RefusingEmsServer.ErrorDescription, xml.errorDesc);

            var dataSet = Assert.Throws<EMSException>(() => new EMSWrapper<DataSet>().loginByEID(new EMSToken(), "EID-1"));
            Assert.Equal(RefusingEmsServer.ErrorCode, dataSet.errorCode);

            // REST calls read a 400 reply as "errorCode header, body".
            var rest = Assert.Throws<EMSException>(() => new EMSWrapper<XmlDocument>().retrieveUserUsingUserId3_2(new EMSToken(), "42", "id", out string status));
            Assert.Equal(RefusingEmsServer.ErrorCode, rest.errorCode);
            Assert.Equal(RefusingEmsServer.ErrorDescription, rest.errorDesc.Trim());
            Assert.Equal("GET /ems/v3_2/ws/user/42.ws", server.LastRequest);
        }

        [Fact]
        public void ErrorStatusesComeBackAsResponsesAndOnlyTheThreeResultTypesAreAccepted()
        {
            var request = WebRequest.Create(httpPath + "closeSession.xml");
            // The 401 comes back as a response instead of a WebException, and it still needs
            // disposing.
            using (HttpWebResponse response = request.GetResponseWithoutException())
            {
                Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
            }
            Assert.Throws<ArgumentNullException>(() => ((WebRequest)null).GetResponseWithoutException());

            // Assert.Throws requires exactly Exception here; a subclass would fail the assertion.
            Assert.Throws<Exception>(() => new EMSWrapper<int>());
        }
    }
}
