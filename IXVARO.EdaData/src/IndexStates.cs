namespace IXVARO.EdaData;

/// <summary>
/// None is 0, the state of an unset value.
/// </summary>
public enum IndexStates
{
    None,
    Adding,
    Clearing,
    Deleting,
    Indexing,
    Optimizing,
    Ready,
}
