/*
 * Base exception for review errors; it carries only a message and supports serialization.
 */
using System;
using System.Runtime.Serialization;

namespace DiscoveryPortal.Domain.Review;

[Serializable]
public class ReviewException : Exception
{
    public ReviewException(string message) : base(message) { }

    protected ReviewException(SerializationInfo info, StreamingContext context) : base(info, context) { }
}
