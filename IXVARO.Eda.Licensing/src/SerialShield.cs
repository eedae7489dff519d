/*
 * Binds functions of the native serialshield.dll through P/Invoke with the StdCall convention and
 * exposes one operation, a computer identifier. GetComputerId first calls SS_R with two fixed
 * strings. It then reads the hardware ID through the native GetHardwardID export, bound here as
 * GetMachineID, and strips every hyphen from it. GetComputerId is the only member callable from
 * outside the class.
 */
using System.Runtime.InteropServices;

namespace IXVARO.Eda.Licensing
{
    internal static class SerialShield
    {
        /// <summary>
        /// Every import resolves against this library name, so the DLL must be loadable when a
        /// native function is first called, or DllNotFoundException is thrown.
        /// </summary>
        private const string DllName = "serialshield.dll";

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "Antidebugging")]
        private static extern void Antidebugging();

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "GetHardwardID")]
        private static extern string GetMachineID();

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "SetApplicationInfo")]
        private static extern void SetApplicationInfo(string AppName, string AppKey);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "SS_DefaultKey")]
        private static extern void SS_DefaultKey(string Username, string LicenseKey, string SerialID);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "SS_Initialize")]
        private static extern void SS_Initialize();

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "SS_IsUnlocked")]
        private static extern bool SS_IsUnlocked();

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "SS_LicenseInfo")]
        private static extern string SS_LicenseInfo();

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "SS_R")]
        private static extern int SS_R(string Name, string Key);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "SS_RemoveKey")]
        private static extern bool SS_RemoveKey();

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "SS_TrialExpired")]
        private static extern bool SS_TrialExpired();

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "SS_TrialMode")]
        private static extern int SS_TrialMode();

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "SSUser")]
        private static extern int SSUser(string FullName, string Key, string SerialID);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "TripleDESDecrypt")]
        private static extern string TripleDESDecrypt(string Text, string Key);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "TripleDESEncrypt")]
        private static extern string TripleDESEncrypt(string Text, string Key);

        public static string GetComputerId()
        {
            // The integer that SS_R returns is discarded, so its outcome does not stop the ID
            // request that follows.
            SS_R("SERIALSHIELD_REGISTRATION_NAME", "SERIALSHIELD_REGISTRATION_KEY");

            string hardwareId = GetMachineID();
            // For example, an ID of the form AB-CD-EF comes back as ABCDEF. A null from the native
            // call would throw NullReferenceException here.
            return hardwareId.Replace("-", "");
        }
    }
}
