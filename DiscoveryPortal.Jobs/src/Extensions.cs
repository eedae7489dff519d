/*
 * Extension helpers that classify a JobDefinition, either by its Status or by its
 * SourceApplication and TargetApplication pair, plus a helper for trimming a path. Each routing
 * predicate requires both an exact source and an exact target. The thirteen pairs tested here are
 * all distinct, so at most one routing predicate is true for any job. For example,
 * RelativityStructured with Review matches only IsNativeToReview.
 */
using System;
using DiscoveryPortal.Common;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Native;
using VELMELIA.Communicator;
using VELMELIA.Logging;

namespace DiscoveryPortal.Jobs;

internal static class Extensions
{
    /// <summary>
    /// True only for the Cancelled status. A paused job returns false here and is detected by
    /// IsPaused instead.
    /// </summary>
    public static bool IsCancelled(this JobDefinition job)
    {
        return job.Status == JobStatusEnum.Cancelled;
    }

    public static bool IsCloudExploreUpload(this JobDefinition job)
    {
        // RelativityStructured appears as a source in several checks; the target alone decides which
        // one matches, e.g. ZipFile here, File or Review below.
        return job.SourceApplication == SourceApplication.RelativityStructured
               && job.TargetApplication == TargetApplication.ZipFile;
    }

    public static bool IsEsiaToReviewJob(this JobDefinition job)
    {
        return job.SourceApplication == SourceApplication.ESIA
               && job.TargetApplication == TargetApplication.Review;
    }

    public static bool IsEsiaDesktopJob(this JobDefinition job)
    {
        return job.SourceApplication == SourceApplication.RelativityStructured
               && job.TargetApplication == TargetApplication.File;
    }

    /// <summary>
    /// The target tested is Relativity, not Review, so a LAWpre10 job aimed at Review does not
    /// match.
    /// </summary>
    public static bool IsExploreToReviewJob(this JobDefinition job)
    {
        return job.SourceApplication == SourceApplication.LAWpre10 &&
               job.TargetApplication == TargetApplication.Relativity;
    }

    public static bool IsIxvaroToRelativityJob(this JobDefinition job)
    {
        // RelativityTenant is a different target from Review, so this does not overlap
        // IsSimpleIxvaroToReview.
        return job.SourceApplication == SourceApplication.IXVARO &&
               job.TargetApplication == TargetApplication.RelativityTenant;
    }

    /// <summary>
    /// This differs from IsIxvaroToRelativityJob only in the target, RelativityOne versus
    /// RelativityTenant.
    /// </summary>
    public static bool IsIxvaroToRelativityOneJob(this JobDefinition job)
    {
        return job.SourceApplication == SourceApplication.IXVARO &&
               job.TargetApplication == TargetApplication.RelativityOne;
    }

    public static bool IsLoadFilesToReview(this JobDefinition job)
    {
        return job.SourceApplication == SourceApplication.SelfServiceLoadFile &&
               job.TargetApplication == TargetApplication.Review;
    }

    public static bool IsNativeToReview(this JobDefinition job)
    {
        return job.SourceApplication == SourceApplication.RelativityStructured &&
               job.TargetApplication == TargetApplication.Review;
    }

    public static bool IsCloudConnectorToReview(this JobDefinition job)
    {
        return job.SourceApplication == SourceApplication.CloudSearch &&
               job.TargetApplication == TargetApplication.Review;
    }

    public static bool IsPaused(this JobDefinition job)
    {
        return job.Status == JobStatusEnum.Paused;
    }

    /// <summary>
    /// This is the reverse direction of IsIxvaroToRelativityJob. The source is RelativityTenant and
    /// the target is IXVARO.
    /// </summary>
    public static bool IsRelativityToIxvaro(this JobDefinition job)
    {
        return job.SourceApplication == SourceApplication.RelativityTenant &&
               job.TargetApplication == TargetApplication.IXVARO;
    }

    public static bool IsRelativityOneToIxvaro(this JobDefinition job)
    {
        return job.SourceApplication == SourceApplication.RelativityOne &&
               job.TargetApplication == TargetApplication.IXVARO;
    }

    public static bool IsSimpleConcordanceToReview(this JobDefinition job)
    {
        return job.SourceApplication == SourceApplication.SimpleConcordance &&
               job.TargetApplication == TargetApplication.Review;
    }

    public static bool IsSimpleIxvaroToReview(this JobDefinition job)
    {
        return job.SourceApplication == SourceApplication.IXVARO &&
               job.TargetApplication == TargetApplication.Review;
    }

    /// <summary>
    /// Removes at most one trailing separator character. For example, "a/b/" with a "/" separator
    /// becomes "a/b", while "a/b//" becomes "a/b/". An empty string is returned unchanged, and a
    /// null path throws when EndsWith is called.
    /// </summary>
    public static string RemoveBackslash(this string path)
    {
        var pathAsString = path;

        // The interpolation turns the separator char into a one-character string so it can be
        // passed to EndsWith.
        if (pathAsString.EndsWith($"{DirectoryPath.DirectorySeparatorChar}"))
        {
            return path.Substring(0, path.Length - 1);
        }

        return path;
    }
}
