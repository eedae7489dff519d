/*
 * Holds preview rows as lists of strings plus an encoding number.
 */
using System.Collections.Generic;

namespace DiscoveryPortal.Api.LoadFiles.Responses
{
    public record GetDatFilePreviewResponse(IList<IList<string>> Preview, int detectedEncoding)
    {

    }
}
