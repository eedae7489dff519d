/*
 * Request context holding one property, "access_token", set to the given token;
 * ClientTokenProviderFactory copies it into a new provider's request properties.
 */
using System.Collections.Generic;
using Relativity.OAuth2Client.Interfaces;

namespace Relativity.OAuth2Client
{
    public class UserContext : IRequestContext
    {
        public UserContext(string accessToken)
        {
            Properties = new Dictionary<string, string>
            {
                {
                    "access_token", 
                    accessToken
                }
            };
        }

        public IReadOnlyDictionary<string, string> Properties { get; }
    }
}
