namespace IXVARO.Licensing.Sentinel.Ems
{
    using Parsers;

    /// <summary>
    /// Provides base functionality for online eid deactivation scenarios.
    /// </summary>
    internal abstract class OnlineEidActivityBase
    {
        /// <summary>
        /// Intializes a new instance of the <see cref="OnlineEidActivityBase"/> class.
        /// </summary>
        /// <param name="emsCore">The <see cref="IEmsCore"./> implementation that will be used.</param>
        protected OnlineEidActivityBase(IEmsCore emsCore, IEmsResponseReader responseReader)
        {
            // Both dependencies are stored as given, with no null check, so a null fails only at
            // first use by a derived class.
            this.EmsCore = emsCore;
            this.ResponseReader = responseReader;
        }

        /// <summary>
        /// Gets the <see cref="IEmsCore"./> implementation that will be used.
        /// </summary>
        protected readonly IEmsCore EmsCore;

        /// <summary>
        /// Gets the EmsResponseReader to be used.
        /// </summary>
        protected readonly IEmsResponseReader ResponseReader;
    }
}
