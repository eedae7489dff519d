namespace ZalsaRen.Analytics.NearDuplicate.MinHash.Algorithm
{
    public interface IHashFunction
    {
        /// <summary>
        /// The fixed-length output of this hashing function.
        /// </summary>
        int Width { get; }

        /// <summary>
        /// The output length equals Width for any input and seed.
        /// </summary>
        byte[] GetHashCode(byte[] data, int seed);
    }
}
