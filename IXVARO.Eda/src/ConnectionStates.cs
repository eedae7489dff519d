/*
 * Two connection states; Connected is value 0 and so the default.
 */
namespace IXVARO.Eda
{
    public enum ConnectionStates
    {
        Connected,
        Disconnected
    }
}
