/*
 * Index change kinds with fixed values: Add is 0 and Delete is 1.
 */
namespace IXVARO.Eda {
    //----------------------------------------------------------------------------
    public enum IndexActions {
        Add = 0,
        Delete = 1,
    }
}
