/*
 * Details of an embedded object: compression, flags, format id and name.
 */
namespace OutsideIn.Options
{
    public interface IObjectInfo
    {
        CompressionValue Compression { get; }

        ObjectInfoFlagsValue Flags { get; }

        int OIFormatId { get; }

        string Name { get; }

    }
}
