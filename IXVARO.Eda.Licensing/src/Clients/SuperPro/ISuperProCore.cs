/*
 * Declares the calls made against the licensing device. Each call takes a caller-owned byte[]
 * packet as its first argument, and most return an int status that GetErrorMessage turns into
 * text.
 */
namespace IXVARO.Eda.Licensing.Clients.SuperPro
{
    // ReSharper disable InconsistentNaming
    internal interface ISuperProCore
    {
        void RNBOsproCheckTerminalService(byte[] packet, int termserv);

        void RNBOsproCleanup();

        int RNBOsproFindFirstUnit(byte[] packet, ushort developerId);

        int RNBOsproFindNextUnit(byte[] packet);

        /// <summary>
        /// The packet size is passed separately from the array, so the two must agree.
        /// </summary>
        void RNBOsproFormatPacket(byte[] packet, uint packetSize);

        /// <summary>
        /// The hard limit comes back through the out parameter, alongside the int status.
        /// </summary>
        int RNBOsproGetHardLimit(byte[] packet, out ushort hardLimit);

        int RNBOsproGetSubLicense(byte[] packet, ushort address);

        /// <summary>
        /// All four version parts come back through ref parameters, so the caller supplies a
        /// variable for each.
        /// </summary>
        int RNBOsproGetVersion(byte[] packet, ref byte majVerion, ref byte minVersion, ref byte revision,
            ref byte osDrvrType);

        int RNBOsproInitialize(byte[] packet);

        /// <summary>
        /// Results are written into response and response32, and the length is given separately
        /// from the arrays.
        /// </summary>
        int RNBOsproQuery(byte[] packet, ushort address, byte[] queryData, byte[] response, ref uint response32,
            ushort length);

        int RNBOsproRead(byte[] packet, ushort address, ref ushort data);

        int RNBOsproReleaseLicense(byte[] packet, ushort address, ref ushort numSubLic);

        int RNBOsproSetContactServer(byte[] packet, string serverName);

        void RNBOsproSetHeartBeat(byte[] packet, int heartBeatValue);

        void RNBOsproSetSharedLicense(byte[] packet, ushort shareMainLic, ushort shareSubLic);

        int RNBOsproWrite(byte[] packet, ushort writePassword, ushort address, ushort data, byte accessCode);

        string GetErrorMessage(int status);
    }
}
