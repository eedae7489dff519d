namespace Norbenor.Transfer
{
    /// <summary>
    /// Marker base of every transfer listener. Manager and sessions keep listeners under this type
    /// and call them through <see cref="FileTransferListener"/>.
    /// </summary>
    public interface TransferListener
    {
    }
}
