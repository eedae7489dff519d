/*
 * Authentication exception for a user who is not logged in or has bad credentials.
 */
using System;
using System.Runtime.Serialization;

namespace DiscoveryPortal.Domain.Review;

[Serializable]
public class ReviewUnauthorizedException : ReviewAuthenticationException
{
    /// <summary>
    /// The fixed text goes in as the base username, so the message reads "Unable to authenticate
    /// user " followed by it.
    /// </summary>
    public ReviewUnauthorizedException() : base("PriviDor user is not logged in or has a invalid username or password") { }

    protected ReviewUnauthorizedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
}
