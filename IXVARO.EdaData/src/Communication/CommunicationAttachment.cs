/*
 * Plain mutable holder pairing the path of an attachment's native file with its file name.
 */
namespace IXVARO.EdaData.Communication;

public class CommunicationAttachment
{
    public string NativeFilePath { get; set; }

    public string FileName { get; set; }
}
