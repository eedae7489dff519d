/*
 * Values are spaced by ten: queued 0, executing 10, done 20.
 */
using System;

namespace IXVARO.Eda.Repositories
{
    [Obsolete("This solely used for TAR review processing")]
    internal enum JobState
    {
        JobQueued = 0,
        JobExecuting = 10,
        JobDone = 20
    };
}
