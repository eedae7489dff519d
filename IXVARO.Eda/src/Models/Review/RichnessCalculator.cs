/*
 * Returns positive documents as a percentage of the total, rounded to two decimals: 37 of 300
 * gives 12.33.
 */
using System;

namespace IXVARO.Eda.Models.Review
{
    internal class RichnessCalculator : IRichnessCalculator
    {
        public double Calculate(int positiveDocuments, int totalDocuments)
        {
            return Math.Round(((double)positiveDocuments / totalDocuments) * 100, 2);
        }
    }
}
