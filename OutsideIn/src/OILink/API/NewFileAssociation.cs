/*
 * How a newly created output file relates to the others, for example as root, sibling or child.
 */
namespace OILink.API
{
    public enum NewFileAssociation
    {
        InvalidA = 0,
        Root,
        Sibling,
        Child,
        Copy,
        RequiredName
    }
}
