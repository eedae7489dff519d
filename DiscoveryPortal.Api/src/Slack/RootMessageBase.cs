using System;

namespace DiscoveryPortal.Api.Slack;

/// <summary>
/// A top-level record of a workspace export (see <see cref="RootMessageType"/>): filled from its
/// JSON object, serialized back, and filed under a directory by its id.
/// </summary>
public abstract class RootMessageBase
{
  public string MessageType { get; }

  protected RootMessageBase(string messageType)
  {
    MessageType = messageType;
  }

  public abstract void UpdateMessage(dynamic jsonMessage);

  public abstract string Serialize();

  public abstract string GetInstantMessageDirectory();

  public abstract string GetMessageId();
}

/// <summary>
/// A user record of a workspace export, the detailed entry of a channel member.
/// </summary>
public sealed class UserMessage
{
}

internal static class UnixTimeStampExtensions
{
  /// <summary>
  /// Seconds since 1970-01-01 UTC as local time; the value it is called on is not used.
  /// </summary>
  public static DateTime UnixTimeStampToDateTime(this DateTime _, double unixTimeStamp)
  {
    return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(unixTimeStamp).ToLocalTime();
  }
}
