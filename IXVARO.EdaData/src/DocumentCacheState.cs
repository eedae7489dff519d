namespace IXVARO.EdaData;

/// <summary>
/// NoCache is 0, so an unset state reads as no cache.
/// </summary>
public enum DocumentCacheState
{
    NoCache,
    CachedOK,
    Error,
}
