/*
 * Review exception raised when a user cannot be authenticated; the username is embedded in the
 * message.
 */
using System;
using System.Runtime.Serialization;

namespace DiscoveryPortal.Domain.Review;

[Serializable]
public class ReviewAuthenticationException : ReviewException
{
    public ReviewAuthenticationException(string username) : base($"Unable to authenticate user {username}") { }

    /// <summary>
    /// Deserialization constructor passed on to ReviewException.
    /// </summary>
    protected ReviewAuthenticationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
}
