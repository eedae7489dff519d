/*
 * The two root message kinds, each described by its own member name.
 */
using System.ComponentModel;

namespace DiscoveryPortal.Api.Slack;

public enum RootMessageType
{
  [Description(nameof(UserMessage))]
  UserMessage,

  [Description(nameof(ChannelMessage))]
  ChannelMessage
}
