/*
 * Records where a document date came from; the byte base type limits values to 0–255, and None is
 * the default.
 */
namespace IXVARO.Dps
{
    public enum DocDateSource : byte
    {
        None = 0,
        FileSystem = 1,
        Parent = 2,
        MapiProperties = 3,
        ArchiveEntry = 4,
        Metadata = 5,
        Forensic_Image = 6,
        Email = 7,
        Note = 8,
        LastProcDate = 9,
        EmbeddedMetadata = 10,
        Appointment = 11,
        Ufdr = 12
    }
}
