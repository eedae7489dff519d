/*
 * Compares texts through their sets of grams of a given length. Similarity is the size of the
 * intersection over the size of the union, while Inclusion is the share of the parent's grams also
 * found in the child. Both return 0 when the divisor would be zero.
 */
using System.Collections.Generic;
using System.Linq;
using ZalsaRen.Analytics.EmailThreading.Data;

namespace ZalsaRen.Analytics.EmailThreading.Processing
{
    internal class TextComparer
    {
        internal static double Similarity(string s1, string s2, int gramLength)
        {
            return Similarity(s1.GetGrams(gramLength), s2.GetGrams(gramLength));
        }

        internal static double Similarity(HashSet<string> grams1, HashSet<string> grams2)
        {
            // Held as a double so the division is floating-point, e.g. {a,b,c} and {b,c,d} give
            // 2/4 = 0.5.
            double intersection = grams1.Intersect(grams2).Count();
            int union = grams1.Union(grams2).Count();
            if (union == 0)
            {
                return 0;
            }
            return intersection/union;
        }

        internal static double Inclusion(string parent, string child, int gramLength)
        {
            return Inclusion(parent.GetGrams(gramLength), child.GetGrams(gramLength));
        }

        private static double Inclusion(HashSet<string> parent, HashSet<string> child)
        {
            int parentGrams = parent.Count;
            if (parentGrams == 0)
            {
                return 0;
            }
            // E.g. parent {a,b,c,d} and child {b,c} give 2/4 = 0.5; grams only in the child do not
            // lower the result.
            return parent.Intersect(child).Count()/(double) parentGrams;
        }
    }
}
