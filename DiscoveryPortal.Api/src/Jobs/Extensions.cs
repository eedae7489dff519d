/*
 * Turns API field id pairs into Ixvaro-to-Relativity mappings whose source and target fields carry
 * only an id.
 */
using System.Collections.Generic;
using System.Linq;
using DiscoveryPortal.Jobs.IxvaroToRelativity;

namespace DiscoveryPortal.Api.Jobs
{
    public static class Extensions
    {
        public static IReadOnlyCollection<IxvaroToRelativityFieldMapping> ToIxvaroApi(
            this IReadOnlyCollection<FieldIdMapping<string, int>> mappedFields)
        {
            // Each string source and int target is explicitly cast to its field id type; ToList
            // runs the projection at once, so the result is a fixed list.
            return mappedFields.Select(f => new IxvaroToRelativityFieldMapping
            {
                Source = new global::DiscoveryPortal.Ixvaro.Fields.IxvaroField {Id = (global::DiscoveryPortal.Ixvaro.Fields.IxvaroFieldId)f.Source},
                Target = new global::DiscoveryPortal.Domain.Relativity.RelativityField {Id = (global::DiscoveryPortal.Domain.Relativity.RelativityFieldId)f.Target}
            }).ToList();
        }
    }
}
