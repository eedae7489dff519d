/*
 * Declares the entry points of the sx32w.dll SuperPro client library, plus the status codes,
 * option values and size limits that go with them. Each native call works on a caller-allocated
 * packet byte array. All but RNBOsproCleanup return a ushort status, which GetErrorMessage turns
 * into fixed text, and they fill their ref, out or array arguments in place. The nested NSPRO_*
 * classes unpack raw byte buffers into typed fields at fixed offsets. The enums group access-code,
 * server-enumeration and protocol values that the native signatures take as plain integers.
 */
using System;
using System.Runtime.InteropServices;

namespace IXVARO.Eda.Licensing.Clients.SuperPro;

    /// <summary>
    /// Holds no per-instance state. Apart from SPRO_APIPACKET_SIZE, everything here is a constant,
    /// an extern declaration, a function that depends only on its argument, or a nested type.
    /// </summary>
    internal static class SuperproNativeApi
    {

        /// <summary>
        /// Fits in 16 bits, the width of the ushort developerID parameters of
        /// RNBOsproFindFirstUnit, RNBOsproGetKeyInfo and RNBOsproEnumServer. RNBOsproGetKeyInfoEx
        /// takes it as a uint instead.
        /// </summary>
        public const int DEV_ID = 57991;
        /// <summary>
        /// The heartbeat constants are named for the int heartBeatValue of RNBOsproSetHeartBeat.
        /// The value -1 can only be passed because that parameter is signed.
        /// </summary>
        public const int INFINITE_HEARTBEAT = -1;
        public const int LIC_UPDATE_INT = 120;
        public const int MAX_HEARTBEAT = 2592000;
        /// <summary>
        /// These lengths match the fixed arrays below. MAX_NAME_LEN (64) matches the serverName
        /// blocks, MAX_ADDR_LEN (32) matches the IPX blocks and NSPRO_SERVER_INFO.serverAddress,
        /// and MAX_IPADDR_LEN (64) matches the IP block of NSPRO_MONITOR_INFO_EX.
        /// </summary>
        public const int MAX_ADDR_LEN = 32;
        public const int MAX_IPADDR_LEN = 64;
        public const int MAX_NAME_LEN = 64;
        public const int MAX_NUM_DEV = 10;
        public const int MIN_HEARTBEAT = 60;
        /// <summary>
        /// Named for the ushort writePassword parameter of the write, decrement, overwrite and
        /// activate calls, so it has to fit in 16 bits.
        /// </summary>
        public const int PW_WRITE = 35156;
        /// <summary>
        /// The RB_*_DRVR and RB_OS_* sets reuse the same small integers: both RB_OS_WINNT and
        /// RB_WINNT_SYS_DRVR are 5, and both RB_OS_LINUX and RB_LINUX_SYS_DRVR are 12. A bare value
        /// therefore doesn't say which set it came from. The osDrvrType byte of RNBOsproGetVersion
        /// is named like the driver set.
        /// </summary>
        public const int RB_AIX_SYS_DRVR = 14;
        public const int RB_AUTODETECT_OS_TYPE = 0;
        public const int RB_DOSRM_LOCAL_DRVR = 1;
        public const int RB_LINUX_LOCAL_DRVR = 13;
        public const int RB_LINUX_SYS_DRVR = 12;
        /// <summary>
        /// RB_MIN_OS_TYPE and RB_MAX_OS_TYPE span 0 to 12. That range covers RB_AUTODETECT_OS_TYPE
        /// and every RB_OS_* value, whose largest is RB_OS_LINUX at 12.
        /// </summary>
        public const int RB_MAX_OS_TYPE = 12;
        public const int RB_MIN_OS_TYPE = 0;
        public const int RB_NW_LOCAL_DRVR = 8;
        public const int RB_OS_DOS = 1;
        public const int RB_OS_LINUX = 12;
        public const int RB_OS_NW = 9;
        public const int RB_OS_OS2 = 6;
        public const int RB_OS_QNX = 10;
        public const int RB_OS_RSRV1 = 2;
        public const int RB_OS_RSRV2 = 0x3;
        public const int RB_OS_WIN32s = 8;
        public const int RB_OS_WIN3x = 4;
        public const int RB_OS_WIN95 = 7;
        public const int RB_OS_WINNT = 5;
        public const int RB_OS2_SYS_DRVR = 6;
        public const int RB_QNX_LOCAL_DRVR = 9;
        public const int RB_SOLARIS_SYS_DRVR = 11;
        public const int RB_UNIX_SYS_DRVR = 10;
        public const int RB_UNIXWARE_SYS_DRVR = 15;
        public const int RB_WIN32s_LOCAL_DRVR = 3;
        public const int RB_WIN3x_LOCAL_DRVR = 2;
        public const int RB_WIN3x_SYS_DRVR = 4;
        public const int RB_WIN95_SYS_DRVR = 7;
        public const int RB_WINNT_SYS_DRVR = 5;
        /// <summary>
        /// Each of these string constants holds exactly its own name as its text.
        /// </summary>
        public const string RNBO_SPN_ALL_MODES = "RNBO_SPN_ALL_MODES";
        public const string RNBO_SPN_BROADCAST = "RNBO_SPN_BROADCAST";
        public const string RNBO_SPN_DRIVER = "RNBO_SPN_DRIVER";
        public const string RNBO_SPN_LOCAL = "RNBO_SPN_LOCAL";
        public const string RNBO_SPN_SERVER_MODES = "RNBO_SPN_SERVER_MODES";
        public const string RNBO_STANDALONE = "RNBO_STANDALONE";
        /// <summary>
        /// The SH_SP_* codes lie between 0x191 (401) and 0x1b3 (435). GetErrorMessage has no case
        /// for any of them, so each maps to its generic fallback text.
        /// </summary>
        public const int SH_SP_APP_NOT_SUPPORTED = 0x1b1;
        public const int SH_SP_BAD_ALGO = 0x191;
        public const int SH_SP_BAD_FILE_INFO = 0x19b;
        public const int SH_SP_CANNOT_HANDLE_FILE = 0x1a6;
        public const int SH_SP_CANNOT_OPEN = 0x195;
        public const int SH_SP_CANNOT_OVERWRITE = 0x197;
        public const int SH_SP_CRYPT_ERROR = 0x1a0;
        public const int SH_SP_FILE_COPY = 0x1b2;
        public const int SH_SP_FRAMEWORK_10 = 0x1ab;
        public const int SH_SP_FRAMEWORK_11 = 0x1ad;
        public const int SH_SP_FRAMEWORK_20_OR_30 = 0x1af;
        public const int SH_SP_FRAMEWORK_REQUIRED = 0x1a5;
        public const int SH_SP_FRAMEWORK_SDK_10 = 0x1ac;
        public const int SH_SP_FRAMEWORK_SDK_11 = 430;
        public const int SH_SP_FRAMEWORK_SDK_20 = 0x1b0;
        public const int SH_SP_HEADER_SIZE_EXCEED = 0x1b3;
        public const int SH_SP_IMPORT_DLL_ERROR = 0x1a7;
        public const int SH_SP_IMPORT_FUNCTION_ERROR = 0x1a8;
        public const int SH_SP_IMPORT_OVERWRITE_ERROR = 0x1a2;
        public const int SH_SP_INVALID_HEADER = 0x198;
        public const int SH_SP_INVALID_MACHINE = 0x19d;
        public const int SH_SP_INVALID_RELOC = 0x19f;
        public const int SH_SP_INVALID_SECTION = 0x19e;
        public const int SH_SP_LONG_MSG = 0x192;
        public const int SH_SP_NO_PESHELL = 0x1a4;
        public const int SH_SP_NOT_ENOUGH_MEMORY = 0x194;
        public const int SH_SP_NOT_WIN32_FILE = 0x19c;
        public const int SH_SP_PATH_NOT_THERE = 410;
        public const int SH_SP_READ_ERROR = 0x193;
        public const int SH_SP_SMARTHEAP_ERROR = 0x1a1;
        public const int SH_SP_STRONG_NAME = 0x1aa;
        public const int SH_SP_TMP_CREATE_ERROR = 0x199;
        public const int SH_SP_WRITE_ERROR = 0x196;
        public const int SH_SP_X64_SHELL_ENGINE = 0x1a9;
        /// <summary>
        /// Among the SP_* values, the error codes are what the ushort results of the native calls
        /// are checked against, with SP_SUCCESS being 0. The same names also hold option and
        /// capability values, and some share a number with an error code, so a value is only
        /// meaningful next to the parameter or result it belongs to.
        /// </summary>
        public const int SP_ACCESS_DENIED = 4;
        public const int SP_ACQUIRE_PORT_TIMEOUT = 0x27;
        /// <summary>
        /// Values 1 and 0, named for the int termserv argument of RNBOsproCheckTerminalService.
        /// </summary>
        public const int SP_ALLOW_CHECK_TERMINAL_CLIENT = 1;
        public const int SP_ALREADY_ZERO = 10;
        public const int SP_BAD_SERVER_MESSAGE = 0x42;
        public const int SP_BROADCAST_NOT_SUPPORTED = 0x41;
        public const int SP_BUFFER_TOO_SMALL = 0x49;
        /// <summary>
        /// Each SP_CAPS_* is a single bit (1, 2, 4, 8). Several can be present in one mask at once,
        /// and each is tested with a bitwise AND against a uint mask.
        /// </summary>
        public const int SP_CAPS_AES_ALGO = 1;
        public const int SP_CAPS_DISABLE_DEVICE_SHARING = 8;
        public const int SP_CAPS_PASSWORD_COUNTER = 2;
        public const int SP_CAPS_SECURE_TUNNEL = 4;
        public const int SP_COUNTER_LIMIT_REACHED = 0x67;
        public const int SP_DEVICE_SHARING_DETECTED = 0x6d;
        public const int SP_DEVID_DOES_NOT_MATCH = 0x6c;
        public const int SP_DISABLE_DEVICE_SHARING = 2;
        /// <summary>
        /// Main-license and sub-license sharing both use 0 for disable and 1 for enable. These line
        /// up with the two ushort arguments of RNBOsproSetSharedLicense.
        /// </summary>
        public const int SP_DISABLE_MAINLIC_SHARING = 0;
        public const int SP_DISABLE_SUBLIC_SHARING = 0;
        public const int SP_DISALLOW_CHECK_TERMINAL_CLIENT = 0;
        public const int SP_DRIVER_IS_BUSY = 30;
        public const int SP_DRIVER_NOT_INSTALLED = 12;
        public const int SP_DRIVER_OPEN_ERROR = 11;
        public const int SP_DRVR_TYPE_NOT_SUPPORTED = 0x3a;
        public const int SP_ENABLE_MAINLIC_SHARING = 1;
        public const int SP_ENABLE_SUBLIC_SHARING = 1;
        public const int SP_FAIL_ON_DRIVER_COMM = 0x3b;
        public const int SP_INIT_NOT_CALLED = 0x39;
        public const int SP_INTERNAL_ERROR = 0x4a;
        public const int SP_INVALID_ACCESS_CODE = 6;
        public const int SP_INVALID_COMMAND = 0x15;
        public const int SP_INVALID_CONT_METHOD = 50;
        public const int SP_INVALID_DEV_CODE = 0x6b;
        public const int SP_INVALID_FUNCTION_CODE = 1;
        public const int SP_INVALID_IRQ_MASK = 0x31;
        public const int SP_INVALID_LICENSE = 0x47;
        public const int SP_INVALID_LOG_PORT_CFG = 0x34;
        public const int SP_INVALID_LOG_PORT_NUM = 0x36;
        public const int SP_INVALID_MACH_TYPE = 0x30;
        public const int SP_INVALID_MEMORY_ADDRESS = 5;
        public const int SP_INVALID_OPERATION = 0x48;
        public const int SP_INVALID_OS_TYPE = 0x35;
        public const int SP_INVALID_PACKET = 2;
        public const int SP_INVALID_PARAMETER = 0x10;
        public const int SP_INVALID_PORT_FLAGS = 0x33;
        public const int SP_INVALID_PORT_TYPE = 0x2f;
        public const int SP_INVALID_ROUTER_FLGS = 0x38;
        public const int SP_IO_COMMUNICATIONS_ERROR = 13;
        /// <summary>
        /// Values 0 and 1 for the formFactor result of RNBOsproGetKeyType. The *_FAMILY_KEY values
        /// further down are for its keyFamily result.
        /// </summary>
        public const int SP_KEY_FORM_FACTOR_PARALLEL = 0;
        public const int SP_KEY_FORM_FACTOR_USB = 1;
        public const int SP_LEASE_EXPIRED = 0x66;
        public const int SP_MEM_ACCESS_ERROR = 0x11;
        public const int SP_MEM_ALIGNMENT_ERROR = 0x1d;
        public const int SP_NO_DIGITAL_SIGNATURE = 0x68;
        public const int SP_NO_LEASE_FEATURE = 0x65;
        public const int SP_NO_LICENSE_AVAILABLE = 70;
        public const int SP_NO_NETWORK = 0x44;
        public const int SP_NO_PORT_FOUND = 9;
        public const int SP_NO_SERVER_RESPONSE = 0x45;
        public const int SP_NO_SERVER_RUNNING = 0x43;
        public const int SP_NORESOURCES = 0x40;
        public const int SP_OS_NOT_SUPPORTED = 0x13;
        public const int SP_PACKET_ALREADY_INITIALIZED = 0x4b;
        public const int SP_PACKET_TOO_SMALL = 15;
        public const int SP_PORT_ALLOCATION_FAILURE = 0x1f;
        public const int SP_PORT_IS_BUSY = 7;
        public const int SP_PORT_RELEASE_FAILURE = 0x20;
        public const int SP_PROTOCOL_NOT_INSTALLED = 0x4c;
        public const int SP_QUERY_TOO_LONG = 20;
        public const int SP_SENDTO_FAILED = 0x3e;
        public const int SP_SERVER_PROBABLY_NOT_UP = 60;
        public const int SP_SERVER_VERSION_NOT_SUPPORTED = 110;
        public const int SP_SHARE_DEFAULT = 3;
        public const int SP_SHARE_MAC_ADDRESS = 2;
        public const int SP_SHARE_USERNAME = 1;
        public const int SP_SIGNAL_NOT_SUPPORTED = 0x2a;
        public const int SP_SOCKET_CREATION_FAILED = 0x3f;
        public const int SP_STRING_BUFFER_TOO_LONG = 0x6a;
        public const int SP_SUCCESS = 0;
        /// <summary>
        /// SP_UNKNOWN_FAMILY_KEY is 0x10, the same number as SP_INVALID_PARAMETER. The first is
        /// read from keyFamily and the second from a call's status, so the two never meet in one
        /// variable by design of the signatures.
        /// </summary>
        public const int SP_SUPERPRO_FAMILY_KEY = 0;
        public const int SP_SYS_API_ERROR = 0x2d;
        public const int SP_SYS_FILE_CORRUPTED = 0x69;
        public const int SP_ULTRAPRO_FAMILY_KEY = 1;
        public const int SP_UNIT_IS_BUSY = 0x2e;
        public const int SP_UNIT_NOT_FOUND = 3;
        public const int SP_UNKNOWN_FAMILY_KEY = 0x10;
        public const int SP_UNKNOWN_HOST = 0x3d;
        public const int SP_UNKNOWN_MACHINE = 0x2c;
        public const int SP_VERSION_NOT_SUPPORTED = 0x12;
        public const int SP_WRITE_NOT_READY = 8;
        /// <summary>
        /// 0x38 is 56, the same limit named in GetErrorMessage's text for code 0x14, which is
        /// SP_QUERY_TOO_LONG.
        /// </summary>
        public const int SPRO_MAX_QUERY_SIZE = 0x38;
        
        /// <summary>
        /// Every import binds to sx32w.dll with CharSet.Ansi and ExactSpelling=false, so the
        /// runtime may also try the entry name with an A suffix. A byte[] argument is pinned and
        /// passed as a pointer to its first element, so the library reads and writes the caller's
        /// array directly. The array must be at least as large as whatever the native side touches.
        /// </summary>
        [DllImport("sx32w.dll", EntryPoint="RNBOsproActivate", CharSet=CharSet.Ansi, ExactSpelling=false)]
        public static extern ushort RNBOsproActivate(byte[] packet, ushort writePassword, ushort activatePassword1, ushort activatePassword2, ushort address);
        [DllImport("sx32w.dll", EntryPoint="RNBOsproCheckTerminalService", CharSet=CharSet.Ansi, ExactSpelling=false)]
        public static extern ushort RNBOsproCheckTerminalService(byte[] packet, int termserv);
        /// <summary>
        /// The only import with no return value, so nothing reports whether cleanup succeeded.
        /// </summary>
        [DllImport("sx32w.dll", EntryPoint="RNBOsproCleanup", CharSet=CharSet.Ansi, ExactSpelling=false)]
        public static extern void RNBOsproCleanup();
        [DllImport("sx32w.dll", EntryPoint="RNBOsproDecrement", CharSet=CharSet.Ansi, ExactSpelling=false)]
        public static extern ushort RNBOsproDecrement(byte[] packet, ushort writePassword, ushort address);
        /// <summary>
        /// Because numServerInfo is ref, the native side can read the count the caller sets and
        /// overwrite it with its own. nsproServerInfo receives raw bytes of the 34-byte record
        /// layout that NSPRO_SERVER_INFO.GetServerInfo decodes.
        /// </summary>
        [DllImport("sx32w.dll", EntryPoint="RNBOsproEnumServer", CharSet=CharSet.Ansi, ExactSpelling=false)]
        public static extern ushort RNBOsproEnumServer(int enumFlag, ushort developerID, byte[] nsproServerInfo, ref ushort numServerInfo);
        /// <summary>
        /// Both data and accessCode come back through ref, so C# requires the caller to initialise
        /// them before the call.
        /// </summary>
        [DllImport("sx32w.dll", EntryPoint="RNBOsproExtendedRead", CharSet=CharSet.Ansi, ExactSpelling=false)]
        public static extern ushort RNBOsproExtendedRead(byte[] packet, ushort address, ref ushort data, ref byte accessCode);
        [DllImport("sx32w.dll", EntryPoint="RNBOsproFindFirstUnit", CharSet=CharSet.Ansi, ExactSpelling=false)]
        public static extern ushort RNBOsproFindFirstUnit(byte[] packet, ushort developerID);
        /// <summary>
        /// Takes nothing but the packet, so any position it continues from must live in that packet
        /// or in the library.
        /// </summary>
        [DllImport("sx32w.dll", EntryPoint="RNBOsproFindNextUnit", CharSet=CharSet.Ansi, ExactSpelling=false)]
        public static extern ushort RNBOsproFindNextUnit(byte[] packet);
        /// <summary>
        /// packetSize is a uint, the same type as SPRO_APIPACKET_SIZE.
        /// </summary>
        [DllImport("sx32w.dll", EntryPoint="RNBOsproFormatPacket", CharSet=CharSet.Ansi, ExactSpelling=false)]
        public static extern ushort RNBOsproFormatPacket(byte[] packet, uint packetSize);
        /// <summary>
        /// The server name comes back as raw bytes in serverNameBuffer, not as a string. Decoding
        /// it and trimming any terminator are left to the caller, and serverNameBufferSize is the
        /// only way the library learns how much room it has.
        /// </summary>
        [DllImport("sx32w.dll", EntryPoint="RNBOsproGetContactServer", CharSet=CharSet.Ansi, ExactSpelling=false)]
        public static extern ushort RNBOsproGetContactServer(byte[] packet, byte[] serverNameBuffer, uint serverNameBufferSize);
        [DllImport("sx32w.dll", EntryPoint="RNBOsproGetFullStatus", CharSet=CharSet.Ansi, ExactSpelling=false)]
        public static extern ushort RNBOsproGetFullStatus(byte[] packet);
        /// <summary>
        /// Uses out rather than ref, so hardLimit needs no initial value.
        /// </summary>
        [DllImport("sx32w.dll", EntryPoint="RNBOsproGetHardLimit", CharSet=CharSet.Ansi, ExactSpelling=false)]
        public static extern ushort RNBOsproGetHardLimit(byte[] packet, out ushort hardLimit);
        /// <summary>
        /// nsproMonitorInfo receives a raw block in the layout NSPRO_MONITOR_INFO.GetKeyInfo reads.
        /// That parser touches the first 204 bytes.
        /// </summary>
        [DllImport("sx32w.dll", EntryPoint="RNBOsproGetKeyInfo", CharSet=CharSet.Ansi, ExactSpelling=false)]
        public static extern ushort RNBOsproGetKeyInfo(byte[] packet, ushort developerID, ushort keyIndex, byte[] nsproMonitorInfo);
        /// <summary>
        /// The all-uint variant. The size argument tells the library the length of
        /// nsproMonitorInfoEx, and NSPRO_MONITOR_INFO_EX.GetKeyInfo reads the first 268 bytes of
        /// that layout.
        /// </summary>
        [DllImport("sx32w.dll", EntryPoint="RNBOsproGetKeyInfoEx", CharSet=CharSet.Ansi, ExactSpelling=false)]
        public static extern ushort RNBOsproGetKeyInfoEx(byte[] packet, uint developerID, uint keyIndex, uint subLicAddress, byte[] nsproMonitorInfoEx, uint size);
        /// <summary>
        /// Three int results come back by ref: keyFamily (compare with the *_FAMILY_KEY values),
        /// formFactor (the SP_KEY_FORM_FACTOR_* values) and memUsed.
        /// </summary>
        [DllImport("sx32w.dll", EntryPoint="RNBOsproGetKeyType", CharSet=CharSet.Ansi, ExactSpelling=false)]
        public static extern ushort RNBOsproGetKeyType(byte[] packet, ref int keyFamily, ref int formFactor, ref int memUsed);
        [DllImport("sx32w.dll", EntryPoint="RNBOsproGetSubLicense", CharSet=CharSet.Ansi, ExactSpelling=false)]
        public static extern ushort RNBOsproGetSubLicense(byte[] packet, ushort address);
        /// <summary>
        /// The four version parts come back as single bytes through ref. osDrvrType is named like
        /// the RB_*_DRVR values.
        /// </summary>
        [DllImport("sx32w.dll", EntryPoint="RNBOsproGetVersion", CharSet=CharSet.Ansi, ExactSpelling=false)]
        public static extern ushort RNBOsproGetVersion(byte[] packet, ref byte majVerion, ref byte minVersion, ref byte revision, ref byte osDrvrType);
        [DllImport("sx32w.dll", EntryPoint="RNBOsproInitialize", CharSet=CharSet.Ansi, ExactSpelling=false)]
        public static extern ushort RNBOsproInitialize(byte[] packet);
        [DllImport("sx32w.dll", EntryPoint="RNBOsproOverwrite", CharSet=CharSet.Ansi, ExactSpelling=false)]
        public static extern ushort RNBOsproOverwrite(byte[] packet, ushort writePassword, ushort overwritePassword1, ushort overwritePassword2, ushort address, ushort data, byte accessCode);
        /// <summary>
        /// Query bytes go in through queryData, and results come back in the response array and in
        /// the 32-bit response32. length is a ushort, with 56 as the limit named by
        /// SPRO_MAX_QUERY_SIZE.
        /// </summary>
        [DllImport("sx32w.dll", EntryPoint="RNBOsproQuery", CharSet=CharSet.Ansi, ExactSpelling=false)]
        public static extern ushort RNBOsproQuery(byte[] packet, ushort address, byte[] queryData, byte[] response, ref uint response32, ushort length);
        /// <summary>
        /// Reads a single 16-bit cell into data.
        /// </summary>
        [DllImport("sx32w.dll", EntryPoint="RNBOsproRead", CharSet=CharSet.Ansi, ExactSpelling=false)]
        public static extern ushort RNBOsproRead(byte[] packet, ushort address, ref ushort data);
        [DllImport("sx32w.dll", EntryPoint="RNBOsproReleaseLicense", CharSet=CharSet.Ansi, ExactSpelling=false)]
        public static extern ushort RNBOsproReleaseLicense(byte[] packet, ushort address, ref ushort numSubLic);
        /// <summary>
        /// The only string parameter. LPStr marshals it as a null-terminated ANSI string, so
        /// characters with no equivalent in the system code page do not reach the library
        /// unchanged.
        /// </summary>
        [DllImport("sx32w.dll", EntryPoint="RNBOsproSetContactServer", CharSet=CharSet.Ansi, ExactSpelling=false)]
        public static extern ushort RNBOsproSetContactServer(byte[] packet, [MarshalAs(UnmanagedType.LPStr)] string serverName);
        /// <summary>
        /// Here the developer code travels as raw bytes with an explicit size, rather than as a
        /// number like the other developer ID parameters.
        /// </summary>
        [DllImport("sx32w.dll", EntryPoint="RNBOsproSetDeveloperCode", CharSet=CharSet.Ansi, ExactSpelling=false)]
        public static extern ushort RNBOsproSetDeveloperCode(byte[] packet, byte[] devCode, uint size);
        [DllImport("sx32w.dll", EntryPoint="RNBOsproSetHeartBeat", CharSet=CharSet.Ansi, ExactSpelling=false)]
        public static extern ushort RNBOsproSetHeartBeat(byte[] packet, int heartBeatValue);
        [DllImport("sx32w.dll", EntryPoint="RNBOsproSetProtocol", CharSet=CharSet.Ansi, ExactSpelling=false)]
        public static extern ushort RNBOsproSetProtocol(byte[] packet, int protocol);
        [DllImport("sx32w.dll", EntryPoint="RNBOsproSetSharedLicense", CharSet=CharSet.Ansi, ExactSpelling=false)]
        public static extern ushort RNBOsproSetSharedLicense(byte[] packet, ushort shareMainLic, ushort shareSubLic);
        /// <summary>
        /// accessCode is a byte, so AccessCodes members, whose underlying type is int, need a
        /// (byte) cast here and in RNBOsproOverwrite.
        /// </summary>
        [DllImport("sx32w.dll", EntryPoint="RNBOsproWrite", CharSet=CharSet.Ansi, ExactSpelling=false)]
        public static extern ushort RNBOsproWrite(byte[] packet, ushort writePassword, ushort address, ushort data, byte accessCode);
        
        /// <summary>
        /// Maps a status code to fixed English text through a switch. Codes with no case fall
        /// through to the fallback, among them 11 (SP_DRIVER_OPEN_ERROR), 0x2c to 0x38, 0x65 to
        /// 0x67, 0x6a, every SH_SP_* value and any negative number. Taking an int lets a ushort
        /// result widen without a cast.
        /// </summary>
        public static string GetErrorMessage(int errCode)
        {
            switch (errCode)
            {
                case 0:
                    return "The function completed successfully.";

                case 1:
                    return "Invalid function code.";

                case 2:
                    return "A checksum error was detected in the command packet, indicating an internal inconsistency. The packet record has not been initialized, or may have been tampered with.";

                case 3:
                    return "Unable to find the desired hardware key. Please verify if the key has been attached properly.";

                case 4:
                    return "Attempted to perform an illegal action on a cell.";

                case 5:
                    return "Invalid memory address. Cannot operate on the reserved cells.";

                case 6:
                    // This text lists access code 7 as well as 0 to 3, while the AccessCodes enum
                    // below stops at 3.
                    return "Invalid access code. The access code must be 0 (read/write data), 1 (read-only data), 2 (counter), 3 (algorithm/hidden), or 7 (AES algorithm).";

                case 7:
                    return "The requested operation could not be completed because the port is busy. This can occur if there is considerable printer activity, or if a unit on the port is performing a write operation and is blocking the port. Try the function again.";

                case 8:
                    return "The write or decrement operation could not be performed due to lack of sufficient power. Try the function again.";

                case 9:
                    return "No parallel ports could be found, or there was a problem with the protocol being used on the network.";

                case 10:
                    return "Cannot decrement a counter that contains the value zero.";

                case 12:
                    return "The Sentinel driver was not installed or detected. Communication to the hardware key was not possible. Verify the device driver is correctly installed.";

                case 13:
                    return "The system device driver is having problems communicating. Verify the device driver is correctly installed.";

                case 15:
                    return "The memory allocated for the API packet is less than the required size.";

                // 0x10 is shared by SP_INVALID_PARAMETER and SP_UNKNOWN_FAMILY_KEY. This is the
                // only text returned for it.
                case 0x10:
                    return "Arguments and values passed to the API function are invalid.";

                case 0x12:
                    return "The current system device driver is outdated. Update the driver.";

                case 0x13:
                    return "The operating system or environment is not supported by the client library.";

                case 0x14:
                    return "You sent a query string longer than 56 characters. Send a shorter string.";

                case 0x15:
                    return "An invalid command was specified in the API call.";

                case 30:
                    return "The Sentinel driver is busy. Try the function again.";

                case 0x1f:
                    return "Failure to allocate a parallel port through the operating system’s parallel port contention handler.";

                case 0x20:
                    return "Failure to release a previously allocated parallel port through the operating system’s parallel port contention handler.";

                case 0x27:
                    return "Failure to access the parallel port within the defined time.";

                case 0x2a:
                    return "The particular system does not support a signal line. For example, an attempt may have been made to use the ACK line on an NEC 9800 computer.";

                case 0x39:
                    return "The key is not initialized.";

                case 0x3a:
                    return "The type of driver access, either direct I/O or system driver, is not supported for the defined operating system and client library.";

                case 0x3b:
                    return "The client library failed to communicate with the Sentinel driver.";

                case 60:
                    return "The Sentinel Protection Server is not responding or the client has timed-out.";

                case 0x3d:
                    return "The Sentinel Protection Server host is unknown or not on the network, or an invalid host name was specified.";

                case 0x3e:
                    return "The client was unable to send a message to the Sentinel Protection Server.";

                case 0x3f:
                    return "Client was unable to open a network socket. Make sure the TCP/IP or IPX protocol stack is properly installed on the system.";

                case 0x40:
                    return "Could not locate enough licensing requirements. Insufficient resources (such as memory) are available to complete the request.";

                case 0x41:
                    return "Broadcast is not supported by the network interface on the system.";

                case 0x42:
                    return "Could not understand the message received from the Sentinel Protection Server. An error occurred in decrypting (or decoding) the message at the client-end.";

                case 0x43:
                    return "Cannot communicate to the Sentinel Protection Server. It may not be available for processing the license request on the specified host. Verify if the Sentinel Protection Server is running on the system.";

                case 0x44:
                    return "Unable to talk to the specified host. Network communication problems encountered.";

                case 0x45:
                    return "There is no Sentinel Protection Server running in the subnet, or the desired key is not available.";

                case 70:
                    return "All licenses are currently in use. The key has no more licenses to issue.";

                case 0x47:
                    return "License is no longer valid. It probably expired due to time-out.";

                case 0x48:
                    return "Specified operation cannot be performed.";

                case 0x49:
                    return "The size of the buffer is not sufficient to hold the expected data.   ";

                case 0x4a:
                    return "An internal error, such as failure to encrypt or decrypt a message being sent or received, has occurred.";

                case 0x4b:
                    return "The API packet was already initialized.";

                case 0x4c:
                    return "The specified protocol is not installed.";

                case 0x68:
                    return "The Sentinel driver binary is not signed by a valid authority.";

                case 0x69:
                    return "The digital certificate of the Sentinel driver is not valid.";

                case 0x6b:
                    return "Invalid Developer Code.";

                case 0x6c:
                    return "The specified developer ID doesn't match the one in Developer Code.";

                case 0x6d:
                    return "Device is shared by more than one system or shared in virtual machine environment.";

                case 110:
                    return "The Sentinel Protection Server from which you are trying to obtain a license is outdated.";
            }
            // Reached for any code that the switch does not list.
            return "Uknown error.";
        }

        /// <summary>
        /// 0x1010 is 4112. Unlike the constants above it is a plain static field, so an assignment
        /// anywhere changes the value every later reader sees. It is a uint to match
        /// RNBOsproFormatPacket's packetSize.
        /// </summary>
        public static uint SPRO_APIPACKET_SIZE = 0x1010;

/// <summary>
/// The five 16-bit counters that NSPRO_MONITOR_INFO.GetKeyInfo reads after its byte blocks. There
/// are no layout attributes, because the fields are filled one by one from a byte array rather than
/// marshalled directly.
/// </summary>
public class NSPRO_KEY_MONITOR_INFO
{
    public ushort developerId;
    public ushort hardLimit;
    public ushort highestUse;
    public ushort inUse;
    public ushort numTimeOut;
}

/// <summary>
/// The 32-bit counterpart filled by NSPRO_MONITOR_INFO_EX.GetKeyInfo. It adds a serial number, a
/// capabilities mask and sub-license counts.
/// </summary>
public class NSPRO_KEY_MONITOR_INFO_EX
{
    public uint capabilities;
    public uint devId;
    public uint hardLimit;
    public uint highestUse;
    public uint inUse;
    public uint numTimeOut;
    public uint reserved;
    public uint serialNum;
    public uint subLicInUse;
    public uint subLicLimit;
}

/// <summary>
/// The byte arrays are allocated once in the constructor. GetKeyInfo copies into those same arrays
/// instead of replacing them, so references a caller already holds see the new contents.
/// </summary>
public class NSPRO_MONITOR_INFO
{
    public ushort protocol;
    public byte[] serverIPAddress;
    public byte[] serverIPXAddress;
    public byte[] serverName;
    public NSPRO_KEY_MONITOR_INFO sproKeyMonitorInfo = new NSPRO_KEY_MONITOR_INFO {
        developerId = 0,
        hardLimit = 0,
        inUse = 0,
        numTimeOut = 0,
        highestUse = 0
    };
    public byte[] version;

    /// <summary>
    /// Sizes 64, 32, 32 and 64 equal the copy lengths in GetKeyInfo. Making any of them shorter
    /// makes GetKeyInfo throw IndexOutOfRangeException.
    /// </summary>
    public NSPRO_MONITOR_INFO()
    {
        this.serverName = new byte[0x40];
        this.serverIPAddress = new byte[0x20];
        this.serverIPXAddress = new byte[0x20];
        this.version = new byte[0x40];
    }

/// <summary>
/// Copies four blocks back to back: name at 0–63, IP address at 64–95, IPX address at 96–127 and
/// version at 128–191. It then reads six 16-bit values at 192, 194, 196, 198, 200 and 202. The
/// buffer needs at least 204 bytes. Shorter input throws partway through, after the earlier fields
/// have already been overwritten.
/// </summary>
public void GetKeyInfo(byte[] bBuffer)
{
    int num;
    int num2 = 0;
    for (num = 0; num < 0x40; num++)
    {
        this.serverName[num2++] = bBuffer[num];
    }
    // num3 carries the running start offset. After the name loop num is 64, so the IP block starts
    // there, and the same hand-off repeats for each later block.
    int num3 = num;
    num2 = 0;
    for (num = num3; num < (0x20 + num3); num++)
    {
        this.serverIPAddress[num2++] = bBuffer[num];
    }
    num3 = num;
    num2 = 0;
    for (num = num3; num < (0x20 + num3); num++)
    {
        this.serverIPXAddress[num2++] = bBuffer[num];
    }
    num3 = num;
    num2 = 0;
    // After the IPX loop num is 128, so version takes bytes 128 to 191 and num ends at 192.
    for (num = num3; num < (0x40 + num3); num++)
    {
        this.version[num2++] = bBuffer[num];
    }
    // num is 192 here. ToInt16 followed by the ushort cast keeps the same 16 bits, so raw bytes FF
    // FF give 65535. BitConverter uses the machine's byte order, which is little-endian on x86 and
    // x64.
    this.protocol = (ushort) BitConverter.ToInt16(bBuffer, num);
    this.sproKeyMonitorInfo.developerId = BitConverter.ToUInt16(bBuffer, num + 2);
    this.sproKeyMonitorInfo.hardLimit = BitConverter.ToUInt16(bBuffer, num + 4);
    this.sproKeyMonitorInfo.inUse = BitConverter.ToUInt16(bBuffer, num + 6);
    this.sproKeyMonitorInfo.numTimeOut = BitConverter.ToUInt16(bBuffer, num + 8);
    this.sproKeyMonitorInfo.highestUse = BitConverter.ToUInt16(bBuffer, num + 10);
}
}

/// <summary>
/// Same scheme as NSPRO_MONITOR_INFO, but with a 64-byte IP block and 32-bit counters, so every
/// offset after the name block shifts.
/// </summary>
public class NSPRO_MONITOR_INFO_EX
{
    public uint protocol;
    public uint reserved;
    public byte[] serverIPAddress;
    public byte[] serverIPXAddress;
    public byte[] serverName;
    /// <summary>
    /// 0x110 is 272. GetKeyInfo below reads no further than byte 267, so a buffer of this size
    /// covers everything it reads.
    /// </summary>
    public uint size = 0x110;
    public NSPRO_KEY_MONITOR_INFO_EX sproKeyMonitorInfo = new NSPRO_KEY_MONITOR_INFO_EX();
    public byte[] version;

    /// <summary>
    /// Sizes 64, 64, 32 and 64. The IP block here is 64 bytes against 32 in NSPRO_MONITOR_INFO, and
    /// each size must equal its loop length in GetKeyInfo.
    /// </summary>
    public NSPRO_MONITOR_INFO_EX()
    {
        this.serverName = new byte[0x40];
        this.serverIPAddress = new byte[0x40];
        this.serverIPXAddress = new byte[0x20];
        this.version = new byte[0x40];
    }

/// <summary>
/// Blocks sit at 0–63 (name), 64–127 (IP), 128–159 (IPX) and 160–223 (version). The uint values
/// follow: protocol at 224, devId at 232, serialNum at 236, capabilities at 240, hardLimit at 244,
/// inUse at 248, numTimeOut at 252, highestUse at 256, subLicLimit at 260 and subLicInUse at 264.
/// The buffer needs at least 268 bytes.
/// </summary>
public void GetKeyInfo(byte[] bBuffer)
{
    int num;
    int num2 = 0;
    for (num = 0; num < 0x40; num++)
    {
        this.serverName[num2++] = bBuffer[num];
    }
    int num3 = num;
    num2 = 0;
    for (num = num3; num < (0x40 + num3); num++)
    {
        this.serverIPAddress[num2++] = bBuffer[num];
    }
    num3 = num;
    num2 = 0;
    for (num = num3; num < (0x20 + num3); num++)
    {
        this.serverIPXAddress[num2++] = bBuffer[num];
    }
    num3 = num;
    num2 = 0;
    for (num = num3; num < (0x40 + num3); num++)
    {
        this.version[num2++] = bBuffer[num];
    }
    this.protocol = BitConverter.ToUInt32(bBuffer, num);
    // Bytes num+4 to num+7 (228 to 231) are not read, so devId starts 8 bytes after protocol
    // rather than 4.
    this.sproKeyMonitorInfo.devId = BitConverter.ToUInt32(bBuffer, num + 8);
    this.sproKeyMonitorInfo.serialNum = BitConverter.ToUInt32(bBuffer, num + 12);
    this.sproKeyMonitorInfo.capabilities = BitConverter.ToUInt32(bBuffer, num + 0x10);
    this.sproKeyMonitorInfo.hardLimit = BitConverter.ToUInt32(bBuffer, num + 20);
    this.sproKeyMonitorInfo.inUse = BitConverter.ToUInt32(bBuffer, num + 0x18);
    this.sproKeyMonitorInfo.numTimeOut = BitConverter.ToUInt32(bBuffer, num + 0x1c);
    this.sproKeyMonitorInfo.highestUse = BitConverter.ToUInt32(bBuffer, num + 0x20);
    this.sproKeyMonitorInfo.subLicLimit = BitConverter.ToUInt32(bBuffer, num + 0x24);
    this.sproKeyMonitorInfo.subLicInUse = BitConverter.ToUInt32(bBuffer, num + 40);
}
}

/// <summary>
/// Holds one 34-byte record: a 32-byte address followed by a 16-bit licence count.
/// </summary>
public class NSPRO_SERVER_INFO
{
    public ushort numLicAvail;
    public byte[] serverAddress;

    public NSPRO_SERVER_INFO()
    {
        this.serverAddress = new byte[0x20];
    }

    /// <summary>
    /// Decodes the record at offset only when the buffer holds all 34 bytes of it. Otherwise it
    /// returns without error and leaves serverAddress and numLicAvail unchanged. For example,
    /// offset 34 needs Length of at least 68, copies bytes 34–65 into serverAddress and reads
    /// numLicAvail from bytes 66–67.
    /// </summary>
    public void GetServerInfo(byte[] bBuffer, int offset)
    {
        int index = 0;
        if (bBuffer.Length >= (0x20 + offset + 2))
        {
            for (int i = offset; i < (0x20 + offset); i++)
            {
                this.serverAddress[index++] = bBuffer[i];
            }
            this.numLicAvail = BitConverter.ToUInt16(bBuffer, 0x20 + offset);
        }
    }
}

        /// <summary>
        /// Values 0 to 3 for the byte accessCode parameters of RNBOsproWrite and RNBOsproOverwrite
        /// and the ref byte of RNBOsproExtendedRead.
        /// </summary>
        public enum AccessCodes
        {
            AC_DATA = 0,
            AC_LOCKDATA = 1,
            AC_COUNTER = 2,
            AC_ALGO = 3
        }

        /// <summary>
        /// Single-bit values for the int enumFlag of RNBOsproEnumServer. They are passed with an
        /// (int) cast.
        /// </summary>
        public enum ENUM_SERVER_FLAG
        {
            NSPRO_RET_ON_FIRST = 1,
            NSPRO_GET_ALL_SERVERS = 2,
            NSPRO_RET_ON_FIRST_AVAILABLE = 4
        }

        /// <summary>
        /// Distinct bits 1, 2, 4 and 8, named for the int protocol of RNBOsproSetProtocol.
        /// Combining them with | gives distinct numbers, for example 3 for TCP together with IPX.
        /// </summary>
        public enum PROTOCOL_FLAG
        {
            NSPRO_TCP_PROTOCOL = 1,
            NSPRO_IPX_PROTOCOL = 2,
            NSPRO_NETBEUI_PROTOCOL = 4,
            NSPRO_SAP_PROTOCOL = 8
        }
    }
