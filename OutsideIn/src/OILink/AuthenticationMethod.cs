/*
 * Which password form an IAuthenticate carries: a SecureString or clear text.
 */
namespace OILink
{
    public enum AuthenticationMethod
    {
        Unknown = 0,
        UsernameSecureStringPassword = 1,
        UsernameClearTextPassword = 2
    }
}
