/*
 * Pairs a source field id with a target field id, as one immutable entry of a field mapping.
 */
using VELMELIA.Communicator;

namespace DiscoveryPortal.Jobs.Communicator;

public readonly struct FieldMapEntry
{
    public FieldMapEntry(FieldId sourceFieldId, FieldId targetFieldId)
    {
        SourceFieldId = sourceFieldId;
        TargetFieldId = targetFieldId;
    }

    public FieldId SourceFieldId { get; }
    public FieldId TargetFieldId { get; }
}
