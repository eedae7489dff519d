/*
 * Immutable counts from adding a tag, with the invalid and already-tagged counts derived from the
 * stored ones.
 */
namespace IXVARO.EdaData.Tagging;

public class AddTagResults
{
    public AddTagResults(int totalNumberOfIds, int numberOfValidIds, int numberOfNewlyTaggedIds)
    {
        TotalNumberOfIds = totalNumberOfIds;
        NumberOfValidIds = numberOfValidIds;
        NumberOfNewlyTaggedIds = numberOfNewlyTaggedIds;
    }

    /// <summary>
    /// For example, 10 total, 8 valid and 5 newly tagged give 3 already tagged and 2 invalid.
    /// </summary>
    public int NumberOfAlreadyTaggedIds => NumberOfValidIds - NumberOfNewlyTaggedIds;

    public int NumberOfInvalidIds => TotalNumberOfIds - NumberOfValidIds;

    public int NumberOfNewlyTaggedIds { get; }
    public int NumberOfValidIds { get; }

    public int TotalNumberOfIds { get; }
}
