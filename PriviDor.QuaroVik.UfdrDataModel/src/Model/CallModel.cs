/*
 * Parses one call-log XML element into a call record with its parties, timestamp and network
 * fields, and records where the item sits in its chunk and in the whole UFDR. ReadXmlToObject
 * checks the call-log filter and null input, reads the id and deleted flag, then hands off to
 * ExtractFieldValues, which dispatches each named field and passes the PARTIES field to
 * ExtractParties. ExtractParties splits parties into sender and recipients and fills either side
 * with the configured primary owner when the data leaves it empty. SetChunkOffset is independent
 * of parsing and returns the offset for the following item.
 */
using PriviDor.QuaroVik.ExtensionLibrary;
using PriviDor.QuaroVik.FileSystems;
using PriviDor.QuaroVik.FileSystems.Cellebrite;
using PriviDor.QuaroVik.FileSystems.Interfaces;
using PriviDor.QuaroVik.UfdrDataModel.Configuration;
using PriviDor.QuaroVik.UfdrDataModel.Interfaces;
using VELMELIA.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace PriviDor.QuaroVik.UfdrDataModel.Model
{
    public class CallModel : ICellebriteModelIdentifier, ICellebriteModelConverter, IPartyList, ISupportChunkOffsets
    {
        public string ModelId { get; set; } = "";
        public string ModelCommunicationType { get; set; } = "Call";
        public string Account { get; set; } = string.Empty;
        public string CallType { get; set; } = string.Empty;
        public string CountryCode { get; set; } = string.Empty;
        public string Direction { get; set; } = string.Empty;
        public string Duration { get; set; } = string.Empty;
        public string NetworkCode { get; set; } = string.Empty;
        public string NetworkName { get; set; } = string.Empty;
        public PartyModel PartyFrom { get; set; } = new();
        /// <summary>
        /// Being a HashSet, recipients that are equal under PartyModel's equality collapse into one
        /// entry.
        /// </summary>
        public HashSet<PartyModel> PartyTo { get; set; } = new();
        public string Source { get; set; } = string.Empty;
        public string Status { get; set; } = string.Empty;
        public CellebriteDateTime CellebriteDateTimeStamp { get; set; } = CellebriteDateTime.Empty();
        public bool DeletedState { get; set; }

        public string ChunkName { get; private set; } = string.Empty;

        /// <summary>
        /// Used as the context in log messages; PartyTo, Source and Status are not included.
        /// </summary>
        public override string ToString() => $"{ModelCommunicationType}<{ModelId}:UIO({UfdrItemOffset}):" +
            $"TS({CellebriteDateTimeStamp})" +
            $":FROM({PartyFrom}):" +
            $":CT({CallType}):" +
            $"A({Account}):" +
            $"CC({CountryCode})" +
            $":DIR({Direction}):DUR({Duration}):" +
            $"NC({NetworkCode}):NN({NetworkName})" +
            $"{(DeletedState ? ":DELETED>" : ">")}";

        /// <summary>
        /// Returns a new set, so changing it leaves PartyTo untouched; if PartyFrom equals a
        /// recipient it appears only once.
        /// </summary>
        public HashSet<PartyModel> GetAllParties()
        {
            HashSet<PartyModel> list = [];
            list.UnionWith(PartyTo);
            list.Add(PartyFrom);
            return list;
        }
        /// <summary>
        /// Only child elements whose type attribute is PARTY, in any letter case, are read, and
        /// they are numbered from 1 for the warning message.
        /// </summary>
        private UfdrResponse ExtractParties(XElement fieldElement, CellebriteChunkFile chunkFile, UfdrOptions options, System.Threading.CancellationToken processCancel)
        {
            UfdrResponse readResult = UfdrResponse.Processed;
            var parties = fieldElement.Elements().Where(ele => ele.Attribute("type")?.Value.ToUpper() == "PARTY");
            int participantNumber = 1;
            foreach (var party in parties)
            {
                if (processCancel.IsCancellationRequested)
                {
                    throw new System.OperationCanceledException();
                }
                PartyModel participant = new();
                readResult = participant.ReadXmlToObject(party, chunkFile, options, processCancel);
                if (readResult == UfdrResponse.Processed)
                {
                    // A later FROM party replaces an earlier one; every other role, including an
                    // empty one, counts as a recipient.
                    if (participant.Role.ToUpper() == "FROM")
                    {
                        PartyFrom = participant;
                    }
                    else
                    {
                        PartyTo.Add(participant);
                    }
                }
                else
                {
                    Log.Warning($"{ToString()} failed to parse participant #{participantNumber}");
                    // Parsing stops at the first failed party and that failure becomes the return
                    // value, but parties read before it are kept and the owner defaults below
                    // still apply.
                    break;
                }
                participantNumber++;
            }
            
            // Example: a call whose only party has role To gets the primary owner as PartyFrom; a
            // PARTIES field with no party elements gets the owner on both sides.
            if (string.IsNullOrWhiteSpace(PartyFrom.Identifier))
            {
                if (options.ReconcileParticipantsWarnings)
                {
                    Log.Debug($"{ToString()} OwnerId added to From (missing in data)");
                }
                PartyFrom = options.PrimaryOwnerParty;
            }

            if (PartyTo.Count < 1)
            {
                if (options.ReconcileParticipantsWarnings)
                {
                    Log.Debug($"{ToString()} OwnerId added to 'To' (missing in data)");
                }
                PartyTo.Add(options.PrimaryOwnerParty);
            }
            
            return readResult;
        }

        /// <summary>
        /// The filter check comes before the null check, so with call logs turned off even a null
        /// element returns Skipped. Cancellation is rethrown; other exceptions are logged and
        /// returned as ExceptionProcessing.
        /// </summary>
        public UfdrResponse ReadXmlToObject(XElement modelElement, CellebriteChunkFile chunkFile, UfdrOptions options, System.Threading.CancellationToken processCancel)
        {
            if (!options.Filters.Has(ParsingFilters.CallLogs))
            {
                return UfdrResponse.Skipped;
            }

            if (modelElement == null)
            {
                LogEx.Error("Call xml is null");
                return UfdrResponse.NoInputFromCaller;
            }

            try
            {
                ModelId = modelElement.SafeAttribute("id");
                DeletedState = modelElement.SafeAttribute("deleted_state").ToUpper() == "DELETED";
                return ExtractFieldValues(options, modelElement, chunkFile, processCancel);
            }
            catch (System.OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                LogEx.Exception(ex, ToString());
                return UfdrResponse.ExceptionProcessing;
            }
        }

        /// <summary>
        /// Fields are matched by name in upper case and unknown names are ignored. readResult
        /// reflects only the last PARTIES field; the other cases fail only by throwing.
        /// </summary>
        private UfdrResponse ExtractFieldValues(UfdrOptions options, XElement modelElement, CellebriteChunkFile chunkFile, System.Threading.CancellationToken processCancel)
        {
            UfdrResponse readResult = UfdrResponse.Processed;
            foreach (var field in modelElement.Elements())
            {
                if (processCancel.IsCancellationRequested)
                {
                    throw new System.OperationCanceledException();
                }
                var tag = field.SafeAttribute("name");
                var value = field.SafeMultiLineValue("value");
                switch (tag.ToUpper())
                {
                    case "ACCOUNT":
                        Account = value.StripCharactersForDAT();
                        break;
                    case "COUNTRYCODE":
                        CountryCode = value.StripCharactersForDAT();
                        break;
                    case "DIRECTION":
                        // Direction and Duration are kept as read, without StripCharactersForDAT.
                        Direction = value;
                        break;
                    case "DURATION":
                        Duration = value;
                        break;
                    case "NETWORKCODE":
                        NetworkCode = value.StripCharactersForDAT();
                        break;
                    case "NETWORKNAME":
                        NetworkName = value.StripCharactersForDAT();
                        break;
                    case "SOURCE":
                        Source = value.StripCharactersForDAT();
                        break;
                    case "STATUS":
                        Status = value.StripCharactersForDAT();
                        break;
                    case "TIMESTAMP":
                        // The timestamp is read from the field's value using the configured parse
                        // time zone, and is what the date filter below checks.
                        CellebriteDateTimeStamp = new CellebriteDateTime(field, "value", options.ParseTimeZone);
                        break;
                    case "TYPE":
                        CallType = value.StripCharactersForDAT();
                        break;
                    case "PARTIES":
                        readResult = ExtractParties(field, chunkFile, options, processCancel);
                        break;
                }
            }
            // The date filter runs after all fields are read, so a filtered call returns Skipped
            // even when party parsing failed.
            if (options.IsContentFiltered(CellebriteDateTimeStamp))
            {
                return UfdrResponse.Skipped;
            }
            return readResult;
        }
        public ulong UfdrItemOffset { get; private set; } = 0;
        public ulong ChunkItemOffset { get; private set; } = 0;

        /// <summary>
        /// Example: a chunk whose UfdrItemStart is 1000 and an in-chunk offset of 5 give
        /// UfdrItemOffset 1005, and the method returns 6 for the next item.
        /// </summary>
        public ulong SetChunkOffset(CellebriteChunkFile chunk, ulong currentItemOffsetInChunk)
        {
            ChunkItemOffset = currentItemOffsetInChunk;
            UfdrItemOffset = chunk.Chunk.UfdrItemStart + ChunkItemOffset;
            ChunkName = chunk.Name;
            return currentItemOffsetInChunk + 1;
        }
    }
}
