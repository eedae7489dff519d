using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using PriviDor.QuaroVik.ExtensionLibrary;
using PriviDor.QuaroVik.FileSystems.Cellebrite;
using PriviDor.QuaroVik.FileSystems.Interfaces;
using PriviDor.QuaroVik.UfdrDataModel.Configuration;
using PriviDor.QuaroVik.UfdrDataModel.Interfaces;

namespace PriviDor.QuaroVik.UfdrDataModel.Model;

/// <summary>
/// This is the party of the conversation and is also the owner if the IsPhoneOwner is true
/// </summary>
public class PartyModel : ICellebriteModelIdentifier, ICellebriteModelConverter
{
    /// <summary>
    /// Compare a Party to another party by its identifier (fuck the rest)
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    public override bool Equals(Object obj)
    {
        // If parameter is null return false.
        if (obj == null || GetType() != obj.GetType())
        {
            return false;
        }

        // Equality rests only on Identifier with an ordinal compare, so two parties with different
        // names or roles but the same identifier count as one in a HashSet.
        var p = (PartyModel)obj;
        return string.Compare(Identifier, p.Identifier, StringComparison.Ordinal) == 0;
    }

    public override int GetHashCode()
    {
        // Hash uses only Identifier to stay consistent with Equals; the constant prefix adds
        // nothing to spread, since every instance shares it.
        return unchecked(17 * 31) + Identifier.GetHashCode();
    }

    public override string ToString()
    {
        return $"{ModelCommunicationType}<{ModelId}:N({Name}):ID({Identifier}):R({Role}){(IsPhoneOwner ? ":OWNER" : "")}{(DeletedState ? ":DELETED>" : ">")}";
    }

    /// <summary>
    /// is this party a deleted item, does not need to be set because it is filled in bytespecing.
    /// Best suggestion, don't serialize this.
    /// </summary>
    public bool DeletedState { get; set; }

    #region C.N.M Model Properties

    /// <summary>
    /// Unique identifier for the Model if present in the data set, blank if not
    /// </summary>
    public string ModelId { get; set; } = "";

    /// <summary>
    /// A hard-coded constant identifier for this Model type
    /// </summary>
    public string ModelCommunicationType { get; set; } = "Party";

    #endregion C.N.M Model Properties

    #region Fields

    private string _identifier = "";

    /// <summary>
    /// Phone number or email or other identifier for the party
    /// </summary>
    public string Identifier
    {
        get => _identifier;
        // Every assignment is normalised here, so a number read as "(555) 123" and one read as
        // "555123" can compare equal if the cleaner reduces both alike.
        set => _identifier = value.CleanContactIfPhoneNumber().StripCharactersForDAT();
    }

    private string _name = "";

    /// <summary>
    /// Commonly the human name for the party, but can be the phone number it's all related in the end
    /// </summary>
    public string Name
    {
        get => _name;
        set => _name = StringEx.StripCharactersForDAT(value);
    }

    private string _role = "";

    /// <summary>
    /// When the party is added to a conversation/chat this is the give role for the participant
    /// </summary>
    public string Role
    {
        get => _role;
        set => _role = value.StripCharactersForDAT();
    }

    /// <summary>
    /// Is this the party (person) that owns the phone being extracted?
    /// </summary>
    public bool IsPhoneOwner { get; set; }

    #endregion Fields

    /// <summary>
    /// This is the XElement for one Party item, this can be used to handle the details of the given options and the resulting object.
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
        if (modelElement == null)
        {
            LogEx.Error("Party xml is null");
            return UfdrResponse.Failed;
        }

        try
        {
            ModelId = modelElement.SafeAttribute("id");
            // Any value other than "deleted" in any casing, including a missing attribute, leaves
            // the party marked as not deleted.
            DeletedState = modelElement.SafeAttribute("deleted_state").ToUpper() == "DELETED";

            foreach (var fieldElement in modelElement.Elements())
            {
                // Checked per field so a large party element can be abandoned mid-read; the catch
                // below rethrows this rather than reporting an error.
                if (processCancel.IsCancellationRequested) throw new OperationCanceledException();

                var fieldType = fieldElement.SafeAttribute("name");

                //we go through all the fields to allow early stoppages of processing if the filter is enabled
                //this is the same problem we have with the Chat model and elements order in the xml
                var fieldValue = fieldElement.SafeMultiLineValue("value");

                // Field names are matched case-insensitively; unknown names are ignored, and a
                // repeated name keeps its last value.
                switch (fieldType.ToUpper())
                {
                    case "IDENTIFIER":
                        Identifier = fieldValue;
                        break;

                    case "NAME":
                        Name = fieldValue;
                        break;

                    case "ROLE":
                        Role = fieldValue;
                        break;

                    case "ISPHONEOWNER":
                        // Only "true" in any casing sets ownership, so "1" or "yes" reads as not
                        // the owner.
                        IsPhoneOwner = fieldValue.ToUpper() == "TRUE";
                        break;
                }
            }
            #region Ownership Correction

            //that's no owner
            if (!IsPhoneOwner) return UfdrResponse.ItemParsed;

            //both are present, no correction needed
            if (!string.IsNullOrWhiteSpace(Identifier) && !string.IsNullOrWhiteSpace(Name))
                return UfdrResponse.ItemParsed;

            //partial correction needed

            //there is no identifier, use the name
            if (string.IsNullOrWhiteSpace(Identifier))
            {
                //if there's no name, use the primary owner
                if (string.IsNullOrWhiteSpace(Name))
                {
                    // With neither value present the party becomes the primary owner wholesale,
                    // both name and identifier copied from options.
                    Name = options.PrimaryOwnerParty.Name;
                    Identifier = options.PrimaryOwnerParty.Identifier;
                }
                else
                {
                    //if this name is not the same as the owner it's no chance of fixing it
                    //it's simply a phone owner without an identity or personal identity
                    Identifier = options.FindOwnerByName(Name, false)?.Identifier
                                 ?? options.PrimaryOwnerParty.Identifier;
                }

                // Returns early so the name-only branch below never runs when the identifier was
                // just filled in.
                return UfdrResponse.ItemParsed;
            }

            //claims to be the owner, but has no name, correct it
            if (string.IsNullOrWhiteSpace(Name))
                Name = options.FindOwnerByIdentifier(Identifier)?.Name ?? options.PrimaryOwnerParty.Name;

            #endregion Ownership Correction

            // Ownership correction only ever fills blanks; a present name or identifier is never
            // replaced with the owner's.
            return UfdrResponse.ItemParsed;
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            // Other failures are logged with the party's current state and reported as Error,
            // leaving the fields read so far set.
            ex.Exception(ToString());
            return UfdrResponse.Error;
        }
    }

    #region Static Methods

    /// <summary>
    /// Extract all Party Models from the Element
    /// </summary>
    /// <param name="partiesElement"></param>
    /// <param name="chunkFile"></param>
    /// <param name="options"></param>
    /// <param name="processCancel"></param>
    /// <returns></returns>
    /// <exception cref="OperationCanceledException"></exception>
    public static IEnumerable<PartyModel> GetParties(XElement partiesElement, CellebriteChunkFile chunkFile,
        UfdrOptions options, CancellationToken processCancel)
    {
        foreach (var partyElement in partiesElement.Elements())
        {
            if (processCancel.IsCancellationRequested) throw new OperationCanceledException();

            var item = new PartyModel();

            // The response is ignored; the identifier check below is what decides whether the item
            // is kept.
            item.ReadXmlToObject(partyElement, chunkFile, options, processCancel);
            //missing identifier means the party element is null
            if (string.IsNullOrWhiteSpace(item.Identifier))
                continue;

            // Lazily yielded; a party with a blank identifier is skipped and the parties after it
            // are still read and returned.
            yield return item;
        }
    }

    /// <summary>
    /// This is used to kill off most of the issues with participant owner, the processing code was originally all over the
    /// place trying to figure out if a failed process was wrapping and missing the owner, etc. This single place is easier to test.
    /// </summary>
    /// <param name="participantList"></param>
    /// <param name="options"></param>
    /// <returns></returns>
    public static PartyModel MatchAndFixParticipantOwner(HashSet<PartyModel> participantList, UfdrOptions options)
    {
        // Only the first owner found is matched; with a HashSet that order is not defined when
        // several are flagged owner.
        if (participantList?.FirstOrDefault(x => x.IsPhoneOwner) is not { } participant) return null;

        return options.MatchParticipantToOwner(participant);
    }

    #endregion Static Methods
}
