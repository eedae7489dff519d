/*
 * Holds a channel record read from a dynamic JSON object. UpdateMessage fills the id, name,
 * creation time, creator, member ids, topic and purpose, and rebuilds the member list on each
 * call. DetailedMembers stays empty until a caller passes user records to SetDetailedMembers.
 * Serialize writes every public property, detailed members included, as indented JSON.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DiscoveryPortal.Api.Slack
{
    public sealed class ChannelMessage : RootMessageBase, IMultiMemberMessage
    {
        public string Id { get; set; } = string.Empty;

        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Stays DateTime.MinValue when "created" is missing or is not numeric.
        /// </summary>
        public DateTime Created { get; set; } = DateTime.MinValue;

        public string CreatedUserId { get; set; } = string.Empty;

        public ICollection<string> Members { get; set; }

        public ICollection<UserMessage> DetailedMembers { get; private set; }

        public string Topic { get; set; } = string.Empty;

        public string Purpose { get; set; } = string.Empty;

        public ChannelMessage(string messageType) : base(messageType)
        {
            Members = new List<string>();
            DetailedMembers = new List<UserMessage>();
        }

        public override void UpdateMessage(dynamic jsonMessage)
        {
            Id = jsonMessage["id"]?.ToString() ?? string.Empty;
            Name = jsonMessage["name"]?.ToString() ?? string.Empty;

            string createdsString = jsonMessage["created"]?.ToString() ?? string.Empty;

            if (!string.IsNullOrEmpty(createdsString))
            {
                if (double.TryParse(createdsString, out double temp))
                {
                    // A value such as "1500000000" parses to 1.5e9 and goes through the
                    // UnixTimeStampToDateTime extension.
                    Created = DateTime.Now.UnixTimeStampToDateTime(temp);
                }
            }

            CreatedUserId = jsonMessage["creator"]?.ToString() ?? string.Empty;

            var members = jsonMessage["members"];

            // A new list on each call, so ids from an earlier message never carry over. A missing
            // "members" key leaves the list empty.
            Members = new List<string>();

            if (members != null)
            {
                foreach (var member in members)
                {
                    Members.Add(member.ToString());
                }
            }

            // Only the nested "value" text is kept. A missing topic or purpose object gives an
            // empty string.
            Topic = jsonMessage["topic"]?["value"] ?? string.Empty;
            Purpose = jsonMessage["purpose"]?["value"] ?? string.Empty;
        }

        public override string Serialize()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        public ICollection<string> GetMembers()
        {
            return Members;
        }

        public void SetDetailedMembers(IList<UserMessage> detailedMembers)
        {
            // Keeps the caller's list reference rather than copying it.
            DetailedMembers = detailedMembers;
        }

        public override string GetInstantMessageDirectory()
        {
            // The public setter accepts null, so null is mapped to an empty directory name.
            return Name ?? string.Empty;
        }

        public override string GetMessageId()
        {
            return Id ?? string.Empty;
        }
    }
}
