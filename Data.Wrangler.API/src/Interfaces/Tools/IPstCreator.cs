/*
 * Declares three PST-building shapes: one-to-one, many-to-many and many-to-one. Each takes output
 * options, a split size, and an optional cancel token and creator monitor. Results go into a
 * result object the caller supplies, not a return value.
 */
using Data.Wrangler.API.Interfaces.Common;
using Data.Wrangler.API.Interfaces.Monitors;
using Data.Wrangler.API.Interfaces.Options;
using Data.Wrangler.API.Results;

using System.Collections.Generic;

namespace Data.Wrangler.API.Interfaces.Tools
{
    interface IPstCreator
    {
        void CreateMultiplePstsFromMultiplePsts(
            IList<IOutputOptions> outputOptionsList,
            SameFromSameCreateContainerResult result,
            int splitSize,
            ICancelToken cancelToken = null,
            ICreatorMonitor progressMonitor = null);

        /// <summary>
        /// Many options feed one OneFromManyCreatePstResult, while the many-to-many method shares
        /// SameFromSameCreateContainerResult with the one-to-one case.
        /// </summary>
        void CreateOnePstFromMultiplePsts(
            IList<IOutputOptions> outputOptionsList,
            OneFromManyCreatePstResult result,
            int splitSize,
            ICancelToken cancelToken = null,
            ICreatorMonitor progressMonitor = null);

        void CreateOnePstFromOnePst(
            IOutputOptions outputOptions,
            SameFromSameCreateContainerResult result,
            int splitSize,
            ICancelToken cancelToken = null,
            ICreatorMonitor progressMonitor = null);
    }
}
