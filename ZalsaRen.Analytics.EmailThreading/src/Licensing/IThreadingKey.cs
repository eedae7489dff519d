namespace ZalsaRen.Analytics.EmailThreading.Licensing
{
    #region usings


    #endregion usings

    public interface IThreadingKey
    {
        #region properties

        /// <summary>
        /// Gets a value indicating whether license is temporary.
        /// </summary>
        bool IsTemporary { get; }

        /// <summary>
        /// Gets a value indicating whether is processing allowed.
        /// </summary>
        bool IsProcessingAllowed { get; }
        #endregion properties
    }
}
