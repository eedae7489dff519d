/*
 * Supplies a client ID, a client secret and a request timeout. ID and secret are read through
 * factory functions, so every property read calls the function again and can see a changed value.
 */
using System;
using Relativity.OAuth2Client.Interfaces;

namespace Relativity.OAuth2Client
{
    public class OAuth2ClientConfiguration : IOAuth2ClientConfiguration
    {
        private readonly Func<string> _clientIdFactory;
        private readonly Func<string> _clientSecretFactory;

        /// <summary>
        /// Uses an empty secret, which ClientTokenProviderFactory rejects with
        /// CredentialsException.
        /// </summary>
        public OAuth2ClientConfiguration(string clientId)
            :
                this(clientId, string.Empty)
        {
        }

        public OAuth2ClientConfiguration(string clientId, string clientSecret)
            :
                this(
                     () => clientId,
                     () => clientSecret)
        {
        }

        public OAuth2ClientConfiguration(Func<string> clientIdFactory, Func<string> clientSecretFacotry)
        {
            this._clientIdFactory = clientIdFactory;
            this._clientSecretFactory = clientSecretFacotry;

            // The default timeout is 30 seconds; the public setter can change it afterwards.
            this.TimeOut = TimeSpan.FromSeconds(30);
        }

        public TimeSpan TimeOut { get; set; }

        public string ClientId => this._clientIdFactory();

        public string ClientSecret => this._clientSecretFactory();
    }
}
