/*
 * Kinds of document: parent, archive node, object, copy, subdocument or unknown. The values start
 * at 1.
 */
namespace OutsideIn
{
    internal enum DocTypeValue
    {
        ParentDoc = 1,
        ArchiveNode = 2,
        Object = 3,
        Copy = 4,
        SubDoc = 5,
        Unknown = 6
    }
}
