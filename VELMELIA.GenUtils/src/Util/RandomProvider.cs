/*
 * Wraps one System.Random behind IRandomProvider; results run from minValue inclusive to maxValue
 * exclusive.
 */
using System;

namespace VELMELIA.GenUtils.Util
{
    public class RandomProvider : IRandomProvider
    {
        private readonly System.Random RandomGenerator = new System.Random();

        public int GetRandomNumber(int minValue, int maxValue)
        {
            return RandomGenerator.Next(minValue, maxValue);
        }
    }
}
