using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using PriviDor.QuaroVik.ExtensionLibrary;
using PriviDor.QuaroVik.FileSystems;
using PriviDor.QuaroVik.FileSystems.Cellebrite;
using PriviDor.QuaroVik.FileSystems.Interfaces;
using PriviDor.QuaroVik.UfdrDataModel.Configuration;
using PriviDor.QuaroVik.UfdrDataModel.Interfaces;
using VELMELIA.Logging;

namespace PriviDor.QuaroVik.UfdrDataModel.Model;

/// <summary>
/// Voicemails attached to the device hold an audio file that needs to be attached and a party
/// </summary>
public class VoiceMailModel : ICellebriteModelIdentifier, ICellebriteModelConverter, ISupportsAttachments, IPartyList,
    ISupportChunkOffsets
{
    public override string ToString()
    {
        // UfdrItemOffset stays 0 until SetChunkOffset has run, so early log lines show offset
        // zero.
        return
            $"{ModelCommunicationType}<{ModelId}:UIO({UfdrItemOffset}):TS({CellebriteDateTimeStamp})" +
            $":FROM({PartyFrom}):" +
            $":D({Duration}):N({Name}){(DeletedState ? ":DELETED>" : ">")}";
    }

    /// <summary>
    /// is this voicemail a deleted item, does not need to be set because it is filled in bytespecing.
    /// Best suggestion, don't serialize this.
    /// </summary>
    public bool DeletedState { get; set; }

    /// <summary>
    /// This can be changed when the original Cellebrite Data structure changes
    /// </summary>
    public string VoiceMailRootPath { get; set; } = "files\\audio\\";

    /// <summary>
    /// This can be changed when the original Cellebrite Data structure changes
    /// </summary>
    public string VoiceMailExtension { get; set; } = ".amr";

    #region C.N.M Model Properties

    /// <summary>
    /// Unique identifier for the Model if present in the data set, blank if not
    /// </summary>
    public string ModelId { get; set; } = "";

    /// <summary>
    /// A hard-coded constant identifier for this Model type
    /// </summary>
    public string ModelCommunicationType { get; set; } = "VoiceMail";

    #endregion C.N.M Model Properties

    #region XElement Fields

    /// <summary>
    /// Get the duration of the voicemail recording as a raw string, we don't attempt a time conversion to keep it safe for DAT
    /// </summary>
    public string Duration { get; set; } = string.Empty;

    /// <summary>
    /// Set the name of the person that published the voicemail item
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Get the Identifier of the person that left the voice mail
    /// </summary>
    public PartyModel PartyFrom { get; set; } = new PartyModel();

    /// <summary>
    /// Get the source process that extracted this voicemail
    /// </summary>
    public string Source { get; set; } = string.Empty;

    /// <summary>
    /// Get the Timestamp of the voicemail
    /// </summary>
    public CellebriteDateTime CellebriteDateTimeStamp { get; set; } = CellebriteDateTime.Empty();

    /// <summary>
    /// The file BLOB of the voicemail
    /// </summary>
    public AttachmentModel Recording { get; set; }

    /// <summary>
    /// A single party is important for voicemail since it is someone that called you, and it is always from someone.
    /// </summary>
    /// <returns></returns>
    public HashSet<PartyModel> GetAllParties() => [PartyFrom];

    #endregion XElement Fields

    #region ICellebriteModelConverter Member

    /// <summary>
    /// This is the XElement for one VoiceMail item
    /// </summary>
    /// <param name="modelElement"></param>
    /// <param name="chunkFile"></param>
    /// <param name="options"></param>
    /// <param name="processCancel"></param>
    /// <returns></returns>
    /// <exception cref="OperationCanceledException"></exception>
    public UfdrResponse ReadXmlToObject(XElement modelElement, CellebriteChunkFile chunkFile, UfdrOptions options,
        CancellationToken processCancel)
    {
        //if voicemails are not selected in the filters we skip
        if (!options.Filters.Has(ParsingFilters.VoiceMail)) return UfdrResponse.FilteredClean;

        if (modelElement == null)
        {
            LogEx.Error("Voicemail xml is null");
            return UfdrResponse.Failed;
        }

        try
        {
            // Filter is checked before the null check, so a null element with voicemails filtered
            // out still returns FilteredClean.
            ModelId = modelElement.SafeAttribute("id");
            DeletedState = modelElement.SafeAttribute("deleted_state").ToUpper() == "DELETED";
            //sequence of events is not guaranteed, and recording and path might be after we already parsed recording,
            //so we need to move that logic after all fields are read
            return ExtractFieldValues(options, modelElement, chunkFile, processCancel);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            ex.Exception(ToString());
            return UfdrResponse.Error;
        }
    }

    /// <summary>
    /// All fields are read before the recording is reconciled, because the RECORDING field may
    /// arrive before NAME in the XML.
    /// </summary>
    private UfdrResponse ExtractFieldValues(UfdrOptions options, XElement modelElement, CellebriteChunkFile chunkFile,
        CancellationToken processCancel)
    {
        foreach (var fieldElement in modelElement.Elements())
        {
            // Cancellation propagates as OperationCanceledException and is rethrown by the caller
            // rather than counted as an error.
            processCancel.ThrowIfCancellationRequested();

            var fieldType = fieldElement.SafeAttribute("name");

            //we go through all the fields to allow early stoppages of processing if the filter is enabled
            //this is the same problem we have with the Chat model and elements order in the xml
            var fieldValue = fieldElement.SafeMultiLineValue("value");

            switch (fieldType.ToUpper())
            {
                case "DURATION":
                    Duration = fieldValue;
                    break;

                case "FROM":
                    //we will allow an early stopping if the from Party is blank (which we have seen happen)
                    if (PartyModel.GetParties(fieldElement, chunkFile, options, processCancel).FirstOrDefault() is not
                        { } item) continue;

                    PartyFrom = item;

                    break;

                case "NAME":
                    Name = fieldValue.StripCharactersForDAT();
                    break;

                case "RECORDING":
                    GetRecording(fieldElement, options);
                    break;

                case "SOURCE":
                    Source = fieldValue.StripCharactersForDAT();
                    break;

                case "TIMESTAMP":
                    // The timestamp is parsed in the run's configured time zone, so the content
                    // filter below compares it in that zone.
                    CellebriteDateTimeStamp = new CellebriteDateTime(fieldElement, "value", options.ParseTimeZone);
                    break;
            }
        }

        //if everything filtered then skip this voicemail
       if (options.IsContentFiltered(CellebriteDateTimeStamp)) return UfdrResponse.FilteredClean;
    
        // Reconciliation only happens for voicemails that pass the content filter, so filtered
        // ones keep whatever GetRecording set.
        ReconcileRecording(options);

        return UfdrResponse.ItemParsed;
    }

    private void GetRecording(XElement fieldElement, UfdrOptions options)
    {
        //the data is here but in the reports it comes in as value=""
        // <field name="RECORDING" type="multimedia">
        // <model type="Attachment" id="2296628">
        // <field name="thumbnail" type="UNKNOWN" value="" />
        // <field name="path" type="UNKNOWN" value="4/6e/5bb7cc8b-4a5e-4306-9d23-0d77cee60510?length=101445" />
        // <field name="size" type="UNKNOWN" value="101449" />
        // </model>
        // </field>
        var child = fieldElement.Elements().FirstOrDefault();
        // A RECORDING field without a child model leaves Recording null, and reconciliation then
        // falls back to the name-based path.
        if (child == null) return;

        Recording = new AttachmentModel
        {
            OriginalFileName = child.SafeAttribute("path").StripCharactersForDAT()
        };

        //the data is here but in the reports it comes in as value=""
        //<model type="Attachment" id="2197288">
        //<field name="thumbnail" type="UNKNOWN" value="34d756f7-869d-46b6-b2d2-cb84d8aa3aa8" />
        //<field name="path" type="UNKNOWN" value="32/54c7d229-eb73-4100-b304-fc3e56cd0302?length=18149" />
        //<field name="size" type="UNKNOWN" value="18149" />
        //</model>

        var idAttributeValue = child.SafeAttribute("id").StripCharactersForDAT();
        // The element's text is tried as a second GUID source when the id attribute is not one.
        var id2ValueValue = child.SafeValue().StripCharactersForDAT();

        //Neither id="" nor value="" are guaranteed to contain a GUID, this is done defensively
        if (Guid.TryParse(idAttributeValue, out _))
        {
            Recording.FileId = idAttributeValue;
            return;
        }

        if (Guid.TryParse(id2ValueValue, out _))
        {
            Recording.FileId = id2ValueValue;
            return;
        }

        Log.Warning($"Recording element does not have a valid GUID " +
                    $"in either 'id' attribute or value, this may cause issues with " +
                    $"file lookup and extraction later. " +
                    $"id attribute: '{idAttributeValue}', " +
                    $"id value: '{id2ValueValue}'");
    }

    private void ReconcileRecording(UfdrOptions options)
    {
        // Only a non-empty FileId takes the lookup path; whitespace still counts as present here.
        if (Recording is { FileId: not (null or "") })
        {
            //in this case the Ufdr reader will transfer over the path
            Recording.OriginalFileName = options.UfdrFile?.LookupFileIdToLocalPath(Recording.FileId) ?? "";

            // When the lookup produces no file name the code falls through and may replace
            // Recording with the name-based attachment.
            if (!string.IsNullOrWhiteSpace(Recording.FileName))
            {
                Recording.ModelId = ModelId;
                Recording.OriginalFileName = Recording.FileName;
                Recording.OriginalExtractedPath = Recording.FileName;
                return;
            }
        }


        // With neither a usable file id nor a name, Recording is left as it was, possibly null or
        // without a resolved file.
        if (!string.IsNullOrEmpty(Name))
        {
            // Name "vm01" gives files\audio\vm01.amr relative to the extraction root.
            var filename = Name + VoiceMailExtension;

            //file transfer for version < 7.13
            Recording = new AttachmentModel
            {
                ModelId = ModelId,
                AttachmentNumber = 1,
                FileId = "",
                OriginalFileName = Path.Combine(VoiceMailRootPath, filename),
                OriginalExtractedPath = Path.Combine(VoiceMailRootPath, filename)
            };
            return;
        }

        Log.Error($"{ModelId} voicemail recording does not have enough information to extract (name and recording are empty)");
    }

    /// <summary>
    /// VoiceMail will only have a single attachment, so this is only filled in as an aggregating source
    /// </summary>
    /// <param name="ufdr"></param>
    public void ResolveAttachmentMetadata(UfdrFile ufdr)
    {
        // Recording can be null when no recording or name was found, so resolution is skipped.
        Recording?.ResolveArchive(ufdr);
    }

    /// <summary>
    /// The item Offset in the UFDR XML, which is the internal Id
    /// </summary>
    public ulong UfdrItemOffset { get; private set; }

    /// <summary>
    /// the Item offsetin the chunk, used to chain model items together
    /// </summary>
    public ulong ChunkItemOffset { get; private set; }

    /// <summary>
    /// Each portable object in the Model chain needs to know the chunk and it's offset for seeking
    /// purposes
    /// </summary>
    /// <param name="chunk">current chunk name</param>
    /// <param name="currentItemOffsetInChunk"></param>
    /// <returns></returns>
    public ulong SetChunkOffset(CellebriteChunkFile chunk, ulong currentItemOffsetInChunk)
    {
        ChunkItemOffset = currentItemOffsetInChunk;
        // Item offset is chunk start plus position in chunk: a chunk starting at 1000 with item 5
        // gives 1005.
        UfdrItemOffset = chunk.Chunk.UfdrItemStart + ChunkItemOffset;
        ChunkName = chunk.Name;
        // Returns the next free offset so the caller can chain items in order through the chunk.
        return currentItemOffsetInChunk + 1;
    }

    public string ChunkName { get; private set; } = string.Empty;

    #endregion ICellebriteModelConverter Member
}
