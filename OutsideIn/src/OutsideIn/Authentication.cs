namespace OutsideIn
{
    using System;
    using System.Security;
    using OILink;

    /*!
     * \brief This class is used to contain the authentication information used to access resources
     *
     */
    public class Authentication : IAuthenticate
    {
        /*!
         * \brief The Username to be used in the authentication.
         */
        private readonly string _Username;
        /*!
         * \brief The Password to be used in the authentication as SecureString.
         */
        private readonly SecureString _SSPassword;
        /*!
         * \brief The Password to be used in the authentication as string.
         */
        private readonly string _CTPassword;
        /*!
         * \brief The authentication method that is in use for this auth object	 
         */
        private readonly AuthenticationMethod _AuthMethod;

        /*!
         * \brief This property returns the username for this object.
         */
        string IAuthenticate.UserName { get { return _Username; } }
        /*!
         * \brief This property returns the SecureString that may hold the password for this object.
         */
        SecureString IAuthenticate.SecureStringPassword { get { return _SSPassword; } }
        /*!
         * \brief This property returns the Clear Text password that may hold the password for this object.
         * 
         * This is provided to support legacy password handling, and should not be used in new code. Secure
         * String is the preferred and supported way for authentication.
         */
        string IAuthenticate.ClearTextPassword { get { return _CTPassword; } }
        /*!
         * \brief This property allows access to the underlying type of authentication to be used.
         */
        AuthenticationMethod IAuthenticate.AuthenticationMethod { get { return _AuthMethod; } }

        /*!
         * \brief Construct an authentication object containing a username and SecureString object password.
         */
        public Authentication(string UserName, SecureString SecureStringPassword)
        {
            // Only one password form is set per object; the other password field stays null, and
            // AuthenticationMethod tells callers which one to read.
            _Username = UserName;
            // The SecureString is kept by reference and is not copied, so disposing it outside
            // this object also affects this object.
            _SSPassword = SecureStringPassword;
            _AuthMethod = AuthenticationMethod.UsernameSecureStringPassword;
        }

        /*!
         * \brief Construct an authentication object containing a username and a clear text string object password.
         * 
         *This method is provided for legacy password handling, and should not be used in new code. Secure
         * String is the preferred and supported way for authentication.
         */
        public Authentication(string UserName, string Password)
        {
            // The clear-text constructor leaves the SecureString null; consumers must branch on
            // the authentication method rather than test both fields.
            _Username = UserName;
            _CTPassword = Password;
            _AuthMethod = AuthenticationMethod.UsernameClearTextPassword;
        }
    }
}
