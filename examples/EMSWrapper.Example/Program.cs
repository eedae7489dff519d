// Example for 030 EMSWrapper: logs in to the licensing entitlement service and is refused. The
// service here is the stand-in from stubs/EMSServer, started on the address App.config names; it
// refuses every call, so what runs is the client's handling of the error replies.
using System;
using System.Configuration;
using System.Xml;
using EMSServer;

internal static class Program
{
    private static int Main()
    {
        string httpPath = ConfigurationManager.AppSettings["httpPath"];
        using (var server = new RefusingEmsServer(httpPath))
        {
            var ems = new EMSWrapper<XmlDocument>();

            // verifyLogin turns the refusal into an error token instead of throwing.
            EMSToken token = ems.verifyLogin("admin", "secret");
            Console.WriteLine($"verifyLogin: isError={token.isError}, session={token.SessionId ?? "(none)"}, message='{token.ErrorMessage}'");

            // The other calls throw EMSException with the service's code and description.
            Try("loginByProductKey", () => ems.loginByProductKey(new EMSToken(), "PK-0001"));
            Try("searchProducts", () => ems.searchProducts(token, null, null, null, null, 10, null, null, "Review", 1));
            Try("retrieveUserUsingUserId3_2", () => ems.retrieveUserUsingUserId3_2(token, "42", "id", out string status));

            Console.WriteLine($"the stand-in answered {server.Requests} requests, last: {server.LastRequest}");
        }
        return 0;
    }

    private static void Try(string call, Action action)
    {
        try
        {
            action();
            Console.WriteLine(call + ": accepted (unexpected)");
        }
        catch (EMSException e)
        {
            Console.WriteLine($"{call}: refused, code={e.errorCode}, desc='{e.errorDesc}'");
        }
    }
}
