/*
 * Supplies the log target for plugin domains, which by default is a BitBucketLogTarget.
 */
using VELMELIA.Logging;

using System;

namespace VELMELIA.Solder
{
    [Serializable]
    public class LoggerFactory
    {
        public virtual ILogTarget CreateLogTarget() => new BitBucketLogTarget();
    }
}
