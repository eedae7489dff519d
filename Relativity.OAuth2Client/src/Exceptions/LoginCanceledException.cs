/*
 * Signals a canceled login using a fixed message; no constructor takes a custom message or an
 * inner exception.
 */
namespace Relativity.OAuth2Client.Exceptions
{
    public class LoginCanceledException : OAuth2ClientException
    {
        private const string _MESSAGE = "The login was canceled. This likely means the login window was closed";

        public LoginCanceledException() : base(_MESSAGE) { }
    }
}
