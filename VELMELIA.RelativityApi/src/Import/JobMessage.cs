/*
 * Keeps only the message text of an Import API status object.
 */
using kCura.Relativity.DataReaderClient;

namespace VELMELIA.RelativityApi.Import;
public class JobMessage
{
    public string Message { get; private set; }

    internal static JobMessage FromRelStatus(Status status)
    {
        return new JobMessage { Message = status.Message };
    }
}
