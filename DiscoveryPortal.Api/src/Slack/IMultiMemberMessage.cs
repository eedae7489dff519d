/*
 * Contract for messages listing several members, both as plain strings and as attachable
 * UserMessage details.
 */
using System.Collections.Generic;

namespace DiscoveryPortal.Api.Slack;

internal interface IMultiMemberMessage
{
  ICollection<UserMessage> DetailedMembers { get; }
  void SetDetailedMembers(IList<UserMessage> detailedMembers);

  ICollection<string> GetMembers();
}
