namespace IXVARO.EdaData;

/// <summary>
/// None is 0, and inserting a member renumbers all later ones.
/// </summary>
public enum InventoryProcessState
{
    None,
    Initializing,
    Inventoried,
    Pending,
    Ready,
}
