/*
 * Declares zip output built from PST input: several zips from a list of PSTs, or one zip from a
 * single PST. It uses the same options, split size, cancel token and monitor parameters as the PST
 * creator.
 */
using Data.Wrangler.API.Interfaces.Common;
using Data.Wrangler.API.Interfaces.Monitors;
using Data.Wrangler.API.Interfaces.Options;
using Data.Wrangler.API.Results;

using System.Collections.Generic;

namespace Data.Wrangler.API.Interfaces.Tools
{
    interface IZipCreator
    {
        /// <summary>
        /// Both methods report into SameFromSameCreateContainerResult, the result type the PST
        /// creator also uses for its one-to-one and many-to-many builds.
        /// </summary>
        void CreateMultipleZipsFromMultiplePsts(
            IList<IOutputOptions> outputOptionsList,
            SameFromSameCreateContainerResult result,
            int splitSize,
            ICancelToken cancelToken = null,
            ICreatorMonitor progressMonitor = null);

        void CreateOneZipFromOnePst(
            IOutputOptions outputOptions,
            SameFromSameCreateContainerResult result,
            int splitSize,
            ICancelToken cancelToken = null,
            ICreatorMonitor progressMonitor = null);
    }
}
