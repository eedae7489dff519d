/*
 * A user name plus a password held as a SecureString or as clear text; AuthenticationMethod says
 * which one applies.
 */
using System.Security;

namespace OILink
{
    public interface IAuthenticate
    {
        string UserName { get; }

        SecureString SecureStringPassword { get; }

        string ClearTextPassword { get; }

        AuthenticationMethod AuthenticationMethod { get; }
    }
}
