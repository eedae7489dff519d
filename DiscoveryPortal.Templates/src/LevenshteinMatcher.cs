/*
 * Picks the Relativity field whose name is most like the constructor's name, from fields passed to
 * Match one at a time. Names are first reduced to lowercase letters and digits. They are then
 * scored as one minus the Levenshtein edit distance over the longer length, so 1 means equal after
 * normalizing.
 */
using System;
using System.Linq;
using DiscoveryPortal.Domain.Relativity;

namespace DiscoveryPortal.Templates
{
    internal sealed class LevenshteinMatcher
    {
        private readonly string fieldName;

        public LevenshteinMatcher(string fieldName)
        {
            this.fieldName = fieldName;
        }

        public RelativityField ClosestField { get; private set; }

        public double LastSimilarity { get; private set; }

        public void Match(RelativityField relativityField)
        {
            var result = GetLevenshteinDistanceSimilarity(fieldName, relativityField.Name);
            // The comparison is strict, so on a tie the earlier field is kept. Since
            // LastSimilarity starts at 0, a field scoring 0 is never chosen, and ClosestField
            // stays null until some field scores above 0.
            if (result > LastSimilarity)
            {
                LastSimilarity = result;
                ClosestField = relativityField;
            }
        }

        private static int GetLevenshteinDistance(string source, string target)
        {
            var sourceLength = source?.Length ?? 0;
            var targetLength = target?.Length ?? 0;
            var matrix = new int[sourceLength + 1, targetLength + 1];

            // First calculation, if one entry is empty return full length
            if (sourceLength == 0)
            {
                return targetLength;
            }

            if (targetLength == 0)
            {
                return sourceLength;
            }

            // Initialization of matrix with row size source length and columns size target length
            #pragma warning disable CC0004
            for (var i = 0; i <= sourceLength; matrix[i, 0] = i++)
            {
                // comment for style cop
            }

            for (var j = 0; j <= targetLength; matrix[0, j] = j++)
            {
                // comment for style cop
            }
            #pragma warning restore CC0004

            // Calculate rows and columns distances
            for (var i = 1; i <= sourceLength; i++)
            {
                for (var j = 1; j <= targetLength; j++)
                {
                    // Each cell is the cheapest of deleting, inserting or substituting one
                    // character, and equal characters substitute at no cost.
                    var cost = target[j - 1] == source[i - 1] ? 0 : 1;

                    matrix[i, j] = Math.Min(
                        Math.Min(matrix[i - 1, j] + 1, matrix[i, j - 1] + 1),
                        matrix[i - 1, j - 1] + cost);
                }
            }

            // return result
            return matrix[sourceLength, targetLength];
        }

        private static double GetLevenshteinDistanceSimilarity(string source, string target)
        {
            source = Normalize(source);
            target = Normalize(target);
            if (source.Equals(target, StringComparison.OrdinalIgnoreCase))
            {
                return 1;
            }

            // Example: "Doc_ID" and "DocumentId" normalize to "docid" and "documentid". That gives
            // distance 5 (insert "ument"), max length 10 and similarity 0.5.
            double maxLength = Math.Max(source?.Length ?? 0, target?.Length ?? 0);
            double distance = GetLevenshteinDistance(source, target);

            // maxLength is never 0 here, because two empty normalized names are equal and return 1
            // above. If only one name is empty, the result is 0.
            return 1.0 - (distance / maxLength);
        }

        private static string Normalize(string s)
        {
            var sb = s
                     .Where(c => char.IsLetterOrDigit(c))
                     .Where(c => !string.IsNullOrWhiteSpace(c.ToString()));
            return string.Join("", sb).ToLowerInvariant();
        }
    }
}
