using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using PriviDor.QuaroVik.ExtensionLibrary;
using PriviDor.QuaroVik.FileSystems.Cellebrite;
using PriviDor.QuaroVik.FileSystems;
using PriviDor.QuaroVik.FileSystems.Interfaces;
using PriviDor.QuaroVik.UfdrDataModel.Configuration;
using PriviDor.QuaroVik.UfdrDataModel.Interfaces;
using VELMELIA.Logging;

#nullable enable

namespace PriviDor.QuaroVik.UfdrDataModel.Model
{
    // Represents a report/instant_messages group of chats
    public class ChatModel : ICellebriteModelIdentifier, ICellebriteModelConverter, IReconcileParticipants, IPartyList, ISupportsAttachments
    {
        public string ModelId { get; set; } = "";
        public string ModelCommunicationType { get; set; } = "Chat-GROUP";

        public override string ToString()
        {
            // Deleted chats carry a ":DELETED" tag before the closing bracket so they stand out in
            // logs.
            return $"{ModelCommunicationType}<{ModelId}:TS({TimeStamp})" +
                   $":M({Messages.Count}):P({Parties.Count})" +
                   $"{(DeletedState ? ":DELETED>" : ">")}";
        }

        public string Account { get; set; } = string.Empty;
        public bool DeletedState { get; set; } = false;
        public int FilteredMessageCount { get; private set; } = 0;
        public CellebriteDateTime LastActivity { get; set; } = CellebriteDateTime.Empty();

        public List<ICellebriteModelIdentifier> Messages { get; set; } = new List<ICellebriteModelIdentifier>();

        public HashSet<PartyModel> Parties { get; set; } = new();
        public string Source { get; set; } = string.Empty;

        /// <summary>
        ///     Return all unique participants into a single list (HashSet)
        /// </summary>
        /// <returns></returns>
        public HashSet<PartyModel> GetAllParties()
        {
            var allParties = new HashSet<PartyModel>();
            // The chat-level participant list comes first, then the senders and recipients of each
            // parsed message; ErrorModel entries are skipped by OfType, so failed messages add no
            // parties.
            allParties.UnionWith(Parties);
            foreach (var model in Messages.OfType<InstantMessageModel>())
            {
                allParties.UnionWith(model.GetAllParties());
            }

            return allParties;
        }

        public CellebriteDateTime TimeStamp { get; set; } = CellebriteDateTime.Empty();

        //
        // Convert XmlNode group chat info to this object Model
        //
        // From type="GroupChat">
        //          <model_field name="Participants">
        //                  <multi_value type = "Party" >
        //          <model_field name="PARTY_TYPE">
        //                  <value>Phone</value>
        //
        public UfdrResponse ReadXmlToObject(XElement modelElement, CellebriteChunkFile chunkFile,
            UfdrOptions options, CancellationToken processCancel)
        {
            // Filtered?
            if (!options.Filters.Has(ParsingFilters.Chats))
            {
                // The group-chats filter is checked before anything is read, so a filtered chat
                // keeps an empty ModelId and no messages.
                return UfdrResponse.Filtered;
            }

            // Just in case there is empty instant_message node
            if (modelElement == null)
            {
                LogEx.Error("Chat xml is null");
                return UfdrResponse.ModelEmpty;
            }

            try
            {
                ModelId = modelElement.SafeAttribute("id");
                UfdrResponse response;

                // Extract party list first, because messages reference parties, creating a party list
                response = ExtractParticipants(modelElement, chunkFile, options, processCancel);
                // Participants must be read before any message, because each message is reconciled
                // against GetAllParties as it is added.
                if (response != UfdrResponse.Success)
                {
                    LogEx.Error($"Chat has no participants {ToString()}");
                    return response;
                }

                // Grab the Element called "Messages", which contains the list of all Messages
                XElement? allMessages =
                    modelElement.Elements().FirstOrDefault(ele =>
                             ele.Attribute("name")?.Value.ToUpper() ==
                             "MESSAGES");
                // Missing the Messages element is treated as an empty model, not as a parsing
                // error, and the chat fields such as Source and TimeStamp stay unread.
                if (allMessages == null)
                {
                    LogEx.Error($"Chat has no messages {ToString()}");
                    return UfdrResponse.ModelEmpty;
                }

                // Only the exact text "DELETED", in any case, marks the chat deleted; a missing
                // attribute or any other state leaves it false.
                DeletedState = modelElement.SafeAttribute("deleted_state").ToUpper() == "DELETED";

                response = ExtractInstantMessages(options, allMessages, chunkFile, processCancel);
                // NOTE: Filtering a message is NOT an invalid chat, just the submessage is filtered.
                if (response == UfdrResponse.Success || response == UfdrResponse.Filtered)
                {
                    // Extract field values after messages, because the value fields need the chat particiapnts to be
                    // extracted as well
                    return ExtractFieldValues(options, modelElement, processCancel);
                }

                return response;
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown before the general catch so a cancelled run is never
                // reported as a field parsing error.
                throw; // Stop the pipeline
            }
            catch (Exception ex)
            {
                LogEx.Exception(ex, ToString());
                // Any other exception is logged with the chat summary and turned into a result
                // code, so one bad chat does not stop the other chats.
                return UfdrResponse.FieldParsingError;
            }
        }


        //
        // Read in all field values from the model
        //
        private UfdrResponse ExtractFieldValues(UfdrOptions options, XElement modelElement, CancellationToken processCancel)
        {
            // Convert generic XML 'model_field' entries to typed C# values
            foreach (var xField in modelElement.Elements())
            {
                processCancel.ThrowIfCancellationRequested();
                string fieldName = xField.SafeAttribute("name");
                string fieldValue = xField.SafeMultiLineValue();

                // Field names are matched without regard to case, and unknown fields are ignored;
                // a repeated field overwrites the earlier value.
                switch (fieldName.ToUpper())
                {
                    case "SOURCE":
                        Source = fieldValue;
                        break;
                    case "TIMESTAMP":
                        TimeStamp = new CellebriteDateTime(xField, "value", options.ParseTimeZone);
                        break;
                    case "LASTACTIVITY":
                        LastActivity = new CellebriteDateTime(xField, "value", options.ParseTimeZone);
                        break;
                    case "ACCOUNT":
                        Account = fieldValue;
                        break;
                }
            }

            return UfdrResponse.Success;
        }


        /// <summary>
        /// CA-37722: In the XML there may be multiple instant_messages grouped
        ///           under a "multi-value" block, rather then a single instant_message
        ///           node.
        ///           So we iterate through all of these "instant_message" entries
        /// </summary>
        private UfdrResponse ExtractInstantMessages(UfdrOptions options, XElement allMessages,
            CellebriteChunkFile chunkFile, CancellationToken processCancel)
        {
            UfdrResponse response = UfdrResponse.Success;
            // The count is taken once up front and used in error ids, such as "Invalid(index 2 of
            // 5)" for the third of five messages.
            var count = allMessages?.Elements()?.Count() ?? 0;

            // An empty message list is still a success, so a chat with participants but no
            // messages is kept.
            if (allMessages == null || !allMessages.Elements().Any() || count <= 0)
            {
                Log.Warning($"Chat has no messages {ModelCommunicationType}:{ModelId}");
                return UfdrResponse.Success;
            }

            var globalMessageCount = 0;
            foreach (var messageXml in allMessages.Elements())
            {
                processCancel.ThrowIfCancellationRequested();
                globalMessageCount++;
                // This is the zero-based position of the message, so the first element gives index
                // 0.
                int perLocalMessageCount = globalMessageCount - 1;
                var chatMessage = new InstantMessageModel("Chat");

                response = chatMessage.ReadXmlToObject(messageXml, chunkFile, options, processCancel);

                switch (response)
                {
                    case UfdrResponse.Success:
                        // Each message is reconciled as soon as it is read, against the
                        // participants known so far, so earlier messages never see parties added
                        // by later ones.
                        chatMessage.ReconcileParticipants(options, GetAllParties());
                        Messages.Add(chatMessage);
                        break;

                    case UfdrResponse.Filtered:
                        // Filtered messages are counted but not stored, and the result is reset so
                        // one filtered message does not mark the whole chat as filtered.
                        FilteredMessageCount++;
                        response = UfdrResponse.Success;
                        break;

                    case UfdrResponse.ModelEmpty:  // We still want to include it in the list
                    default:

                        // A message id that is not a GUID is replaced by its index position, so
                        // every error entry still gets a usable id.
                        bool validId = Guid.TryParse(chatMessage.ModelId, out var parsedGuid);
                        ErrorModel addModel = new()
                        {
                            ModelId = validId
                                ? parsedGuid.ToString()
                                : $"Invalid(index {perLocalMessageCount} of {count})",
                            ModelCommunicationType = validId ? chatMessage.ModelCommunicationType : "Chat",
                            Response = response,
                            Model = chatMessage,
                        };
                        Messages.Add(addModel);
                        // Failed messages are kept as ErrorModel entries and the result is reset,
                        // so a chat with bad messages still succeeds.
                        response = UfdrResponse.Success;
                        break;
                }
            }

            // Every branch above resets the response to Success, so this always returns Success
            // once the loop runs.
            return response;
        }

        //
        // Extract Chat Participants
        //
        // From type="GroupChat">
        //          <model_field name="Participants">
        //                  <multi_value type = "Party" >
        //          <model_field name="PARTY_TYPE">
        //                  <value>Phone</value>
        //
        private UfdrResponse ExtractParticipants(XElement modelElement, CellebriteChunkFile chunkFile,
            UfdrOptions options, CancellationToken processCancel)
        {
            var response = UfdrResponse.Success;

            var xParticipants =
                modelElement.Elements().FirstOrDefault(ele =>
                    ele.Attribute("name")?.Value.ToUpper() ==
                    "PARTICIPANTS");

            if (xParticipants == null)
            {
                // seen occasionally, SMS is unowned or missing
                Log.Warning(
                    $"Chat has no participants for {ModelCommunicationType}:{ModelId}, adding default owner as participant");

                // With no participant element the primary owner becomes the only chat party, so
                // reconciling messages still has someone to fill in.
                Parties.Add(options.PrimaryOwnerParty);
                return UfdrResponse.Success;
            }

            foreach (var eParty in xParticipants.Elements()
                         .Where(eParty => eParty.SafeAttribute("type").ToUpper() == "PARTY"))
            {
                var party = new PartyModel();
                // The response is overwritten by each party; the chat succeeds when any party was
                // read, and only successful parties are kept.
                response = party.ReadXmlToObject(eParty, chunkFile, options, processCancel);

                if (response == UfdrResponse.Success)
                {
                    Parties.Add(party);
                }
            }

            return Parties.Count > 0 ? UfdrResponse.Success : response;
        }


        /// <summary>
        /// The passed list is ignored; each message is reconciled against the chat's own merged
        /// parties instead.
        /// </summary>
        public void ReconcileParticipants(UfdrOptions options, HashSet<PartyModel>? unused)
        {
            // Update each instant message model to be reconciled
            //    Because Chat's might be missing from/to fields, we fill them in from chat participant list.
            //    Because Chat's might be empty but have a valid conversation attachment, we make sure to fill in apporpriate fields 
            //    for different conditions
            //
            foreach (var model in Messages.OfType<IReconcileParticipants>())
            {
                model.ReconcileParticipants(options, GetAllParties());
            }
        }

        public void ResolveAttachmentMetadata(UfdrFile ufdr)
        {
            // Only messages that support attachments are resolved, so ErrorModel entries are
            // skipped.
            foreach (var model in Messages.OfType<ISupportsAttachments>())
            {
                model.ResolveAttachmentMetadata(ufdr);
            }
        }
    }


    public class ErrorModel : ICellebriteModelIdentifier
    {
        public string ModelId { get; set; } = string.Empty;
        public string ModelCommunicationType { get; set; } = string.Empty;
        public UfdrResponse Response { get; set; } = UfdrResponse.GeneralException;
        public ICellebriteModelIdentifier? Model { get; set; } = null;
        public Exception? Exception { get; set; } = null;
    }
}
