namespace VELMELIA.GenUtils.Util
{
    public interface IRandomProvider
    {
        /// <summary>
        /// RandomProvider treats maxValue as exclusive: (1, 6) yields 1 through 5.
        /// </summary>
        int GetRandomNumber(int minValue, int maxValue);
    }
}
