/*
 * Pairs a list of field names with an integer detected-encoding value.
 */
using System.Collections.Generic;

namespace DiscoveryPortal.Api.LoadFiles.Responses
{
    public sealed record GetDatFileFieldNamesResponse(IList<string> FieldNames, int DetectedEncoding);
}
