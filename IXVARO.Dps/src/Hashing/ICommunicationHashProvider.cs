/*
 * Hashes either a whole DpsCommunication or a single CommunicationHashingItem.
 */
using IXVARO.EdaData.Communication;

namespace IXVARO.Dps.Hashing
{
    public interface ICommunicationHashProvider
    {
        void HashDpsCommunication(DpsCommunication item);
        void HashCommunicationItem(CommunicationHashingItem item);
    }
}
