namespace IXVARO.EdaData;

/// <summary>
/// None is 0, the default for an unset value.
/// </summary>
public enum ExclusiveTo
{
    None,
    OneAgent,
    OneMachine,
}
