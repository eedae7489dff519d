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
    // Represents standard Cellebrite instant_message
    public class InstantMessageModel : ICellebriteModelIdentifier, ICellebriteModelConverter, IReconcileParticipants,
        ISupportsAttachments, IPartyList, ISupportChunkOffsets
    {
        public string ModelId { get; set; } = "";
        public string ModelCommunicationType { get; set; } = "Chat";
        public ulong UfdrItemOffset { get; private set; } = 0;
        public ulong ChunkItemOffset { get; private set; } = 0;
        public string ChunkName { get; private set; } = string.Empty;

        public InstantMessageModel(string modelNameOverride = "")
        {
            // A blank override keeps the default "Chat" type; ExtractFieldValues can still replace
            // it from the TYPE field.
            if (!string.IsNullOrWhiteSpace(modelNameOverride))
            {
                ModelCommunicationType = modelNameOverride;
            }
        }

        public override string ToString()
        {
            return $"{ModelCommunicationType}<{ModelId}:UIO({UfdrItemOffset}):TS({CellebriteDateTimeStamp})" +
                   $":FROM({PartyFrom}):" +
                   $":T({InstantMessageType}):TA({TypeAttribute}):S({Status})" +
                   $":A({Attachments.Count})" +
                   $"{(DeletedState ? ":DELETED>" : ">")}";
        }

        public string TypeAttribute { get; set; } = "";

        public List<AttachmentModel> Attachments { get; set; } = new List<AttachmentModel>();
        public string Body { get; set; } = "";
        public bool DeletedState { get; set; } = false;

        public CellebriteDateTime CellebriteDateTimeStamp { get; set; } = CellebriteDateTime.Empty();
        public string Folder { get; set; } = "";
        public string InstantMessageType { get; set; } = "";
        public PartyModel PartyFrom { get; set; } = new PartyModel();
        public HashSet<PartyModel> PartyTo { get; set; } = new();
        public string Source { get; set; } = "";
        public string Status { get; set; } = "";
        public string Subject { get; set; } = "";

        /// <summary>
        /// CA-39090: For all chat model types, the consumer wants to invoke the Pre-Load to get a collective
        ///           unique participants list, then assign it to each chat -- The issue is that not all group
        ///           chats include the participants list, so we need to dynamically create the participants list
        ///           based on the participants parsed from instant_message's "From, To" entries.
        /// </summary>
        /// <returns>A unique list of participants for the instant_message for the Participants field</returns>
        public HashSet<PartyModel> GetAllParties()
        {
            var allParties = new HashSet<PartyModel>();
            allParties.UnionWith(PartyTo);
            // PartyFrom is always added, even when it is still the empty default before
            // reconciling.
            allParties.Add(PartyFrom);

            return allParties;
        }


        /// <summary>
        ///     //model_field name="Parts"
        ///     	<multi_value type="MessageParts">
        ///				<multi_value id = "1" type= "Attachment" >
        ///					<model_field name= "Name" >
        ///						< value >IMG_2036.HEIC </ value >
        ///					</ model_field >
        ///					< model_field name= "OffsetBegin" >
        ///                    <value>16987</value>
        ///                </model_field >
        ///                < model_field name= "OffsetEnd" >
        ///                 < value > 455168 </ value >
        ///                </ model_field >
        ///                < model_field name= "Size" >
        ///                  < value > 438179 </ value >
        ///                </ model_field >
        ///        </ multi_value >
        /// </ multi_value >
        /// </summary>
        public UfdrResponse ReadXmlToObject(XElement modelElement, CellebriteChunkFile chunkFile,
                                                UfdrOptions options, CancellationToken processCancel)
        {
            // Filtered?
            if (!options.Filters.Has(ParsingFilters.Chats))
            {
                // The chats filter applies to each message, so a chat made only of filtered
                // messages is still read but holds no messages.
                return UfdrResponse.Filtered;
            }

            // Just in case there is empty instant_message node
            if (modelElement == null)
            {
                LogEx.Error("Instant message xml is null");
                return UfdrResponse.ModelEmpty;
            }

            try
            {
                ModelId = modelElement.SafeAttribute("id");
                // Only the exact text "DELETED", in any case, marks the message deleted.
                DeletedState = modelElement.SafeAttribute("deleted_state").ToUpper() == "DELETED";
                TypeAttribute = modelElement.SafeAttribute("type");

                return ExtractFieldValues(options, modelElement, chunkFile, processCancel);
            }
            catch (OperationCanceledException)
            {
                throw; // Stop the pipeline
            }
            catch (Exception ex)
            {
                LogEx.Exception(ex, ToString());
                return UfdrResponse.FieldParsingError;
            }
        }

        /// <summary>
        /// Read in all field values from the model
        /// </summary>
        private UfdrResponse ExtractFieldValues(UfdrOptions options, XElement modelElement, CellebriteChunkFile chunkFile, CancellationToken processCancel)
        {
            // Run through once for the "type" setting, because "Body/Subject/others" are dependant on it
            foreach (var xField in modelElement.Elements())
            {
                processCancel.ThrowIfCancellationRequested();
                string fieldName = xField.SafeAttribute("name");
                string filedValue = xField.SafeMultiLineValue();

                if (fieldName.ToUpper() == "TYPE")
                {
                    InstantMessageType = filedValue;

                    switch (InstantMessageType.ToUpper())
                    {
                        case "MMS":
                            ModelCommunicationType = "MMS"; // NOT PLURAL
                            break;
                        case "SMS":
                            ModelCommunicationType = "SMS"; // NOT PLURAL
                            break;
                        default:
                            ModelCommunicationType = "Chat";
                            break;
                    }
                }
            }

            // Convert generic XML 'model_field' entries to typed C# values
            foreach (var xField in modelElement.Elements())
            {
                processCancel.ThrowIfCancellationRequested();
                string fieldName = xField.SafeAttribute("name");
                string filedValue = xField.SafeMultiLineValue();

                switch (fieldName.ToUpper())
                {
                    case "SOURCE":
                        // CA-37392 Stripping "0x00" from fields because: 
                        //    1. It can't be converted into DAT
                        //    2. It breaks FromUTF8 in PowerShell (not a valid UTF-8 character)
                        Source = filedValue.StripCharactersForDAT();
                        break;

                    case "BODY":
                        // CA-37392 Stripping "0x00" from fields because:
                        //    1. It can't be converted into DAT
                        //    2. It breaks FromUTF8 in PowerShell (not a valid UTF-8 character)
                        Body = filedValue.CleanFieldForDAT();
                        break;

                    case "TIMESTAMP":
                        CellebriteDateTimeStamp = new CellebriteDateTime(xField, "value", options.ParseTimeZone);
                        break;

                    case "STATUS":
                        // CA-37392 Stripping "0x00" from fields because:
                        //    1. It can't be converted into DAT
                        //    2. It breaks FromUTF8 in PowerShell (not a valid UTF-8 character)
                        Status = filedValue.StripCharactersForDAT();
                        break;

                    case "FOLDER":
                        // CA-37392 Stripping "0x00" from fields because:
                        //    1. It can't be converted into DAT
                        //    2. It breaks FromUTF8 in PowerShell (not a valid UTF-8 character)
                        Folder = filedValue.StripCharactersForDAT();
                        break;

                    case "SUBJECT":
                        // CA-37392 Stripping "0x00" from fields because:
                        //    1. It can't be converted into DAT
                        //    2. It breaks FromUTF8 in PowerShell (not a valid UTF-8 character)
                        Subject = filedValue.StripCharactersForDAT();
                        break;

                    case "FROM": 
                        // CA-37723 - Possible to have more then one party, so need to pick first only
                        var partiesFrom = PartyModel.GetParties(xField, chunkFile, options, processCancel).ToList();
                        if (partiesFrom.Any())
                        {
                            PartyFrom = partiesFrom.First();
                        }
                        break;

                    case "TO":
                        // TO replaces the recipient set outright rather than adding to it.
                        PartyTo = PartyModel.GetParties(xField, chunkFile, options, processCancel).ToHashSet();
                        break;

                    case "ATTACHMENTS":
                        Attachments = AttachmentModel.ReadXmlAttachments(xField, chunkFile,  options, processCancel).ToList();
                        break;
                }
            }

            // The content filter runs after all fields are read, because it needs the parsed
            // timestamp; a filtered message has still been fully parsed.
            if (options.IsContentFiltered(CellebriteDateTimeStamp))
            {
                return UfdrResponse.Filtered;
            }

            return UfdrResponse.Success;
        }


        public void ReconcileParticipants(UfdrOptions options, HashSet<PartyModel>? participantList)
        {
            // Make sure we have a Plaintiff/owner/party is filled in.  Older dumps are missing
            // Owner/MainDevice information, and we want to insert it for proper matching.
            var ownerParty = PartyModel.MatchAndFixParticipantOwner(participantList, options);
            // The primary owner is used when no participant can be matched as owner, so ownerParty
            // is never null below.
            if (ownerParty == null)
            {
                ownerParty = options.PrimaryOwnerParty;
            }

            // A sender counts as missing when its Identifier is blank, which covers the empty
            // default PartyModel.
            if (string.IsNullOrWhiteSpace(PartyFrom.Identifier))
            {
                if (options.ReconcileParticipantsWarnings)
                {
                    Log.Debug($"ReconcileParticipants: {this.ToString()} missing FROM, filling in {ownerParty.Identifier}");
                }
                PartyFrom = ownerParty;
            }

            // When a participant list exists, every participant except the sender is added to the
            // recipients, on top of any already parsed TO parties; the set removes duplicates.
            if (participantList != null && participantList.Count > 0)
            {
                if (options.ReconcileParticipantsWarnings)
                {
                    Log.Debug($"ReconcileParticipants: {this.ToString()} missing TO, filling in from ChatParticipants");
                }

                foreach (var participant in participantList)
                {
                    if (!participant.Equals(PartyFrom))
                    {
                        PartyTo.Add(participant);
                    }
                }
            }
            else if (PartyTo.Count <= 0)
            {
                if (options.ReconcileParticipantsWarnings)
                {
                    Log.Debug($"ReconcileParticipants: {this.ToString()} missing TO, " +
                                          $"filling in from {ownerParty.Identifier} (no chat participant list avail)");
                }

                PartyTo.Add(ownerParty);
            }
        }


        /// <summary>
        ///    CA-37746 - For new Ufdr format, due to message attachments
        ///               we need to resolve the archive and offset for each attachment
        /// </summary>
        public void ResolveAttachmentMetadata(UfdrFile ufdr)
        {
            foreach (AttachmentModel attachment in Attachments)
            {
                attachment.ResolveArchive(ufdr);
            }
        }


        public ulong SetChunkOffset(CellebriteChunkFile chunk, ulong currentItemOffsetInChunk)
        {
            ChunkItemOffset = currentItemOffsetInChunk;
            // The item offset in the whole report is the chunk start plus the offset in the chunk,
            // so a chunk starting at 1000 with offset 5 gives 1005.
            UfdrItemOffset = chunk.Chunk.UfdrItemStart + ChunkItemOffset;
            ChunkName = chunk.Name;

            // The returned value is the offset for the next item, so each message takes one slot.
            return currentItemOffsetInChunk + 1;
        }
    }
}
