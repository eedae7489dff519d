using System;
using DiscoveryPortal.Common;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Native;
using VELMELIA.Communicator;
using VELMELIA.Logging;

namespace DiscoveryPortal.Jobs;

/// <summary>
/// Job helpers that classify a job by its source/target pair; each pair is matched exactly, so a
/// new pair needs a new check.
/// </summary>
internal static class Extensions
{
    public static bool IsCancelled(this JobDefinition job)
    {
        return job.Status == JobStatusEnum.Cancelled;
    }

    public static bool IsCloudExploreUpload(this JobDefinition job)
    {
        // CloudExplore appears as a source in several checks; the target alone decides which one
        // matches, e.g. LAWpre10 here, ESIADesktop or Relativity below.
        return job.SourceApplication == SourceApplication.CloudExplore
               && job.TargetApplication == TargetApplication.LAWpre10;
    }

    public static bool IsEsiaToReviewJob(this JobDefinition job)
    {
        return job.SourceApplication == SourceApplication.ESIAClassic
               && job.TargetApplication == TargetApplication.Relativity;
    }

    public static bool IsEsiaDesktopJob(this JobDefinition job)
    {
        return job.SourceApplication == SourceApplication.CloudExplore
               && job.TargetApplication == TargetApplication.ESIADesktop;
    }

    public static bool IsExploreToReviewJob(this JobDefinition job)
    {
        return job.SourceApplication == SourceApplication.LAWpre10 &&
               job.TargetApplication == TargetApplication.Relativity;
    }

    public static bool IsIxvaroToRelativityJob(this JobDefinition job)
    {
        // RelativityServer is a different target from Relativity, so this does not overlap
        // IsSimpleIxvaroToReview.
        return job.SourceApplication == SourceApplication.IXVARO &&
               job.TargetApplication == TargetApplication.RelativityServer;
    }

    public static bool IsIxvaroToRelativityOneJob(this JobDefinition job)
    {
        return job.SourceApplication == SourceApplication.IXVARO &&
               job.TargetApplication == TargetApplication.RelativityOne;
    }

    public static bool IsLoadFilesToReview(this JobDefinition job)
    {
        return job.SourceApplication == SourceApplication.LoadFile &&
               job.TargetApplication == TargetApplication.Relativity;
    }

    public static bool IsNativeToReview(this JobDefinition job)
    {
        return job.SourceApplication == SourceApplication.CloudExplore &&
               job.TargetApplication == TargetApplication.Relativity;
    }

    public static bool IsCloudConnectorToReview(this JobDefinition job)
    {
        return job.SourceApplication == SourceApplication.PriviDor &&
               job.TargetApplication == TargetApplication.Relativity;
    }

    public static bool IsPaused(this JobDefinition job)
    {
        return job.Status == JobStatusEnum.Paused;
    }

    public static bool IsRelativityToIxvaro(this JobDefinition job)
    {
        return job.SourceApplication == SourceApplication.Relativity &&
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
               job.TargetApplication == TargetApplication.Relativity;
    }

    public static bool IsSimpleIxvaroToReview(this JobDefinition job)
    {
        return job.SourceApplication == SourceApplication.IXVARO &&
               job.TargetApplication == TargetApplication.Relativity;
    }

    /// <summary>
    /// Removes at most one trailing separator: "a\b\" becomes "a\b", but "a\b\\" becomes "a\b\". An
    /// empty string is returned unchanged.
    /// </summary>
    public static string RemoveBackslash(this string path)
    {
        var pathAsString = path;

        if (pathAsString.EndsWith($"{DirectoryPath.DirectorySeparatorChar}"))
        {
            return path.Substring(0, path.Length - 1);
        }

        return path;
    }
}
