/*
 * Links a document's IxvaroId to an optional EdaId that may be null.
 */
namespace IXVARO.EdaData;

public class IxvaroDocumentIdentifier
{
    public int? EdaId { get; set; }
    public int IxvaroId { get; set; }
}
